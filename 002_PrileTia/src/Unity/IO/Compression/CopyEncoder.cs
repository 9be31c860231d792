/*
 * Writes one DEFLATE stored block: a three-bit header with BFINAL and block type 00, byte
 * alignment, LEN and its one's complement NLEN, then the raw input bytes, which are consumed from
 * the input.
 */
namespace Unity.IO.Compression {
using System;
using System.IO.Compression;

internal class CopyEncoder {
    private const int PaddingSize = 5;
    private const int MaxUncompressedBlockSize = 1 << 16;

    public CopyEncoder() {
    }

    public void GetBlock(DeflateInput input, OutputBuffer output,
        bool isFinal) {
        int count = 0;
        if (input != null) {
            // Write len
            count = Math.Min(input.Count, output.FreeBytes - PaddingSize -
                output.BitsInBuffer);
            // A stored block holds at most 65535 bytes; the cap here is 65536 minus 5, which is
            // 65531.
            if (count > MaxUncompressedBlockSize - PaddingSize) {
                count = MaxUncompressedBlockSize - PaddingSize;
            }
        }
        if (isFinal) {
            output.WriteBits(3, 1); // HDR, WriteBits(BFINAL, BTYPE[-])
        } else {
            output.WriteBits(3, 0);
        }
        output.FlushBits(); // Align to byte boundary
        WriteLenNLen((ushort)count, output);
        // Write data
        if (input != null && count > 0) {
            output.WriteBytes(input.Buffer, input.StartIndex, count);
            input.ConsumeBytes(count);
        }
    }

    private void WriteLenNLen(ushort len, OutputBuffer output) {
        output.WriteUInt16(len);
        // NLEN is the bitwise complement, so LEN 5 gives 0xFFFA.
        ushort value = (ushort)~len;
        output.WriteUInt16(value);
    }
}
}
