using System;
using System.IO;
using PrileTia.Nornelia.Domain;

namespace PrileTia.Nornelia.Util
{
    /// <summary>
    /// Binary form of the battle events. One Serialize call writes the value (made with no
    /// buffer) or reads into it (made with a buffer), so an event lists its fields once per side.
    /// Little-endian, no field names: both sides must call in the same order.
    /// </summary>
    public class BinSerializer : IDisposable
    {
        private readonly MemoryStream _stream;
        private readonly BinaryWriter _writer;
        private readonly BinaryReader _reader;

        private readonly SerializerMode _mode;

        public BinSerializer()
        {
            _mode = SerializerMode.Write;
            _stream = new MemoryStream();
            _writer = new BinaryWriter(_stream);
        }

        public BinSerializer(byte[] buffer)
        {
            _mode = SerializerMode.Read;
            _stream = new MemoryStream(buffer, false);
            _reader = new BinaryReader(_stream);
        }

        public byte[] GetBuffer()
        {
            _writer.Flush();
            return _stream.ToArray();
        }

        public void Serialize(ref bool value)
        {
            if (_mode == SerializerMode.Write) _writer.Write(value);
            else value = _reader.ReadBoolean();
        }

        public void Serialize(ref byte value)
        {
            if (_mode == SerializerMode.Write) _writer.Write(value);
            else value = _reader.ReadByte();
        }

        public void Serialize(ref ushort value)
        {
            if (_mode == SerializerMode.Write) _writer.Write(value);
            else value = _reader.ReadUInt16();
        }

        public void Serialize(ref int value)
        {
            if (_mode == SerializerMode.Write) _writer.Write(value);
            else value = _reader.ReadInt32();
        }

        public void Serialize(ref uint value)
        {
            if (_mode == SerializerMode.Write) _writer.Write(value);
            else value = _reader.ReadUInt32();
        }

        public void Serialize(ref float value)
        {
            if (_mode == SerializerMode.Write) _writer.Write(value);
            else value = _reader.ReadSingle();
        }

        public void Serialize(ref Vector3D value)
        {
            Serialize(ref value.X);
            Serialize(ref value.Y);
            Serialize(ref value.Z);
        }

        /// <summary>
        /// Enums go as 32 bits (the battle enums are int or uint).
        /// </summary>
        public void SerializeEnum<T>(ref T value) where T : struct, Enum
        {
            if (_mode == SerializerMode.Write) _writer.Write(unchecked((int)Convert.ToInt64(value)));
            else value = (T)Enum.ToObject(typeof(T), _reader.ReadInt32());
        }

        public void Dispose()
        {
            if (_writer != null) _writer.Dispose();
            if (_reader != null) _reader.Dispose();
            _stream.Dispose();
        }
    }
}
