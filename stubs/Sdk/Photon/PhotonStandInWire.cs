// Stand-in for the Photon client SDK (ExitGames.Client.Photon): the stand-in's own TCP protocol, shared by PhotonPeer and the game server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
	/// <summary>
	/// Frames are a 4-byte little-endian length followed by that many bytes: kind (byte), code (byte),
	/// return code (short), text (tagged value), parameters (tagged value: Dictionary&lt;byte, object&gt; or null).
	/// Connect: client sends Text = application name, the server echoes the frame to accept.
	/// Request: Code = operation code. Response: Code = operation code, ReturnCode, Text = debug message.
	/// Event: Code = event code. Disconnect (server to client): ReturnCode = (short)StatusCode reported.
	/// Parameter values are tagged so they read back as the same .NET type.
	/// </summary>
	public static class PhotonStandInWire
	{
		public enum Kind : byte { Connect = 1, Request = 2, Response = 3, Event = 4, Disconnect = 5 }

		public class Frame
		{
			public Kind Kind;
			public byte Code;
			public short ReturnCode;
			public string Text;
			public Dictionary<byte, object> Parameters;
		}

		enum Tag : byte { Null, Byte, Bool, Short, Int, Long, Float, Double, String, Bytes, Ints, Strings, Hashtable, Dictionary, Objects, Custom }

		static readonly Dictionary<Type, KeyValuePair<byte, SerializeMethod>> _writers = new Dictionary<Type, KeyValuePair<byte, SerializeMethod>>();
		static readonly Dictionary<byte, DeserializeMethod> _readers = new Dictionary<byte, DeserializeMethod>();

		/// <summary>Registers a custom value type under a one-byte code; false if the type or code is taken.</summary>
		public static bool RegisterType(Type type, byte code, SerializeMethod serialize, DeserializeMethod deserialize)
		{
			lock (_readers)
			{
				if (_writers.ContainsKey(type) || _readers.ContainsKey(code))
					return false;
				_writers[type] = new KeyValuePair<byte, SerializeMethod>(code, serialize);
				_readers[code] = deserialize;
				return true;
			}
		}

		public static Frame Connect(string appName) { return new Frame { Kind = Kind.Connect, Text = appName }; }
		public static Frame Request(byte opCode, Dictionary<byte, object> parameters) { return new Frame { Kind = Kind.Request, Code = opCode, Parameters = parameters }; }
		public static Frame Response(byte opCode, short returnCode, string debugMessage, Dictionary<byte, object> parameters)
		{
			return new Frame { Kind = Kind.Response, Code = opCode, ReturnCode = returnCode, Text = debugMessage, Parameters = parameters };
		}
		public static Frame Event(byte code, Dictionary<byte, object> parameters) { return new Frame { Kind = Kind.Event, Code = code, Parameters = parameters }; }

		/// <summary>Writes one frame with a single Write call; callers writing from several threads lock around it.</summary>
		public static void WriteFrame(Stream stream, Frame frame)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8);
			w.Write(0);
			w.Write((byte)frame.Kind);
			w.Write(frame.Code);
			w.Write(frame.ReturnCode);
			WriteValue(w, frame.Text);
			WriteValue(w, frame.Parameters);
			w.Flush();
			byte[] buffer = ms.GetBuffer();
			BitConverter.TryWriteBytes(new Span<byte>(buffer, 0, 4), (int)ms.Length - 4);
			stream.Write(buffer, 0, (int)ms.Length);
			stream.Flush();
		}

		/// <summary>Reads one frame; returns null when the stream ends cleanly before a frame.</summary>
		public static Frame ReadFrame(Stream stream)
		{
			byte[] head = new byte[4];
			if (!ReadExactly(stream, head, true))
				return null;
			byte[] body = new byte[BitConverter.ToInt32(head, 0)];
			ReadExactly(stream, body, false);
			BinaryReader r = new BinaryReader(new MemoryStream(body), Encoding.UTF8);
			Frame frame = new Frame { Kind = (Kind)r.ReadByte(), Code = r.ReadByte(), ReturnCode = r.ReadInt16() };
			frame.Text = (string)ReadValue(r);
			frame.Parameters = (Dictionary<byte, object>)ReadValue(r);
			return frame;
		}

		static bool ReadExactly(Stream stream, byte[] buffer, bool endAllowed)
		{
			int read = 0;
			while (read < buffer.Length)
			{
				int n = stream.Read(buffer, read, buffer.Length - read);
				if (n == 0)
				{
					if (endAllowed && read == 0)
						return false;
					throw new EndOfStreamException();
				}
				read += n;
			}
			return true;
		}

		public static void WriteValue(BinaryWriter w, object value)
		{
			KeyValuePair<byte, SerializeMethod> custom;
			if (value == null) w.Write((byte)Tag.Null);
			else if (value is byte) { w.Write((byte)Tag.Byte); w.Write((byte)value); }
			else if (value is bool) { w.Write((byte)Tag.Bool); w.Write((bool)value); }
			else if (value is short) { w.Write((byte)Tag.Short); w.Write((short)value); }
			else if (value is int) { w.Write((byte)Tag.Int); w.Write((int)value); }
			else if (value is long) { w.Write((byte)Tag.Long); w.Write((long)value); }
			else if (value is float) { w.Write((byte)Tag.Float); w.Write((float)value); }
			else if (value is double) { w.Write((byte)Tag.Double); w.Write((double)value); }
			else if (value is string) { w.Write((byte)Tag.String); w.Write((string)value); }
			else if (value is byte[]) { byte[] a = (byte[])value; w.Write((byte)Tag.Bytes); w.Write(a.Length); w.Write(a); }
			else if (value is int[]) { int[] a = (int[])value; w.Write((byte)Tag.Ints); w.Write(a.Length); foreach (int i in a) w.Write(i); }
			else if (value is string[]) { string[] a = (string[])value; w.Write((byte)Tag.Strings); w.Write(a.Length); foreach (string s in a) WriteValue(w, s); }
			else if (value is Hashtable)
			{
				Hashtable h = (Hashtable)value;
				w.Write((byte)Tag.Hashtable); w.Write(h.Count);
				foreach (KeyValuePair<object, object> kv in h) { WriteValue(w, kv.Key); WriteValue(w, kv.Value); }
			}
			else if (value is Dictionary<byte, object>)
			{
				Dictionary<byte, object> d = (Dictionary<byte, object>)value;
				w.Write((byte)Tag.Dictionary); w.Write(d.Count);
				foreach (KeyValuePair<byte, object> kv in d) { w.Write(kv.Key); WriteValue(w, kv.Value); }
			}
			else if (value is object[]) { object[] a = (object[])value; w.Write((byte)Tag.Objects); w.Write(a.Length); foreach (object o in a) WriteValue(w, o); }
			else if (TryGetWriter(value.GetType(), out custom))
			{
				byte[] data = custom.Value(value);
				w.Write((byte)Tag.Custom); w.Write(custom.Key); w.Write(data.Length); w.Write(data);
			}
			else throw new NotSupportedException("PhotonStandInWire cannot send a value of type " + value.GetType());
		}

		static bool TryGetWriter(Type type, out KeyValuePair<byte, SerializeMethod> writer)
		{
			lock (_readers) return _writers.TryGetValue(type, out writer);
		}

		/// <summary>Reads one tagged value; a custom value whose code is not registered reads as its raw bytes.</summary>
		public static object ReadValue(BinaryReader r)
		{
			int n;
			switch ((Tag)r.ReadByte())
			{
				case Tag.Null: return null;
				case Tag.Byte: return r.ReadByte();
				case Tag.Bool: return r.ReadBoolean();
				case Tag.Short: return r.ReadInt16();
				case Tag.Int: return r.ReadInt32();
				case Tag.Long: return r.ReadInt64();
				case Tag.Float: return r.ReadSingle();
				case Tag.Double: return r.ReadDouble();
				case Tag.String: return r.ReadString();
				case Tag.Bytes: return r.ReadBytes(r.ReadInt32());
				case Tag.Ints:
					int[] ints = new int[r.ReadInt32()];
					for (int i = 0; i < ints.Length; i++) ints[i] = r.ReadInt32();
					return ints;
				case Tag.Strings:
					string[] strings = new string[r.ReadInt32()];
					for (int i = 0; i < strings.Length; i++) strings[i] = (string)ReadValue(r);
					return strings;
				case Tag.Hashtable:
					Hashtable h = new Hashtable();
					n = r.ReadInt32();
					for (int i = 0; i < n; i++) { object k = ReadValue(r); h[k] = ReadValue(r); }
					return h;
				case Tag.Dictionary:
					Dictionary<byte, object> d = new Dictionary<byte, object>();
					n = r.ReadInt32();
					for (int i = 0; i < n; i++) { byte k = r.ReadByte(); d[k] = ReadValue(r); }
					return d;
				case Tag.Objects:
					object[] objects = new object[r.ReadInt32()];
					for (int i = 0; i < objects.Length; i++) objects[i] = ReadValue(r);
					return objects;
				case Tag.Custom:
					byte code = r.ReadByte();
					byte[] data = r.ReadBytes(r.ReadInt32());
					DeserializeMethod reader;
					lock (_readers) _readers.TryGetValue(code, out reader);
					return reader != null ? reader(data) : data;
				default: throw new InvalidDataException("PhotonStandInWire: unknown value tag");
			}
		}
	}
}
