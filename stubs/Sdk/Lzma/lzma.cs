// Stand-in for the LZMA for Unity plug-in (lzma): decompresses LZMA-alone data with SharpCompress.
using System;
using System.IO;
using SharpCompress.Compressors.LZMA;

public static class lzma
{
	/// <summary>
	/// inBuffer holds 5 property bytes then, when hasSizeHeader is set, the 8-byte little-endian output size,
	/// then the LZMA stream. A non-zero outputLength gives the output size instead.
	/// </summary>
	public static byte[] decompressBuffer(byte[] inBuffer, bool hasSizeHeader, int outputLength)
	{
		byte[] properties = new byte[5];
		Array.Copy(inBuffer, properties, 5);
		int offset = hasSizeHeader ? 13 : 5;
		long size = outputLength != 0 ? outputLength : (hasSizeHeader ? BitConverter.ToInt64(inBuffer, 5) : -1);
		using (LzmaStream input = new LzmaStream(properties, new MemoryStream(inBuffer, offset, inBuffer.Length - offset), inBuffer.Length - offset, size))
		using (MemoryStream output = new MemoryStream())
		{
			input.CopyTo(output);
			return output.ToArray();
		}
	}
}
