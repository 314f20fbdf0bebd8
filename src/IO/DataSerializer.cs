using System;
using System.IO;
using System.Text;

namespace ColossalFramework.IO
{
    /// <summary>
    /// Writes an IDataContainer to a stream and reads it back. The layout is the version (UInt32) followed by
    /// whatever the container writes: Int32 and UInt32 as 4 little-endian bytes, Bool as one byte, strings as
    /// UTF-8 with a 7-bit encoded length; a shared string is preceded by a Bool telling whether it is not null.
    /// </summary>
    public class DataSerializer
    {
        [Flags]
        public enum Mode
        {
            Memory = 1,
            File = 2,
            // Read only the header part of a container
            Header = 4
        }

        BinaryWriter m_Writer;
        BinaryReader m_Reader;
        Mode m_Mode;
        uint m_Version;

        DataSerializer(Mode mode, uint version)
        {
            m_Mode = mode;
            m_Version = version;
        }

        public Mode mode
        {
            get { return m_Mode; }
        }

        public uint version
        {
            get { return m_Version; }
        }

        public static void Serialize(Stream stream, Mode mode, uint version, IDataContainer data)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                var s = new DataSerializer(mode, version) { m_Writer = writer };
                writer.Write(version);
                data.Serialize(s);
            }
        }

        public static T Deserialize<T>(Stream stream, Mode mode) where T : IDataContainer, new()
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                var s = new DataSerializer(mode, reader.ReadUInt32()) { m_Reader = reader };
                var data = new T();
                data.Deserialize(s);
                data.AfterDeserialize(s);
                return data;
            }
        }

        public void WriteSharedString(string value)
        {
            m_Writer.Write(value != null);
            if (value != null)
                m_Writer.Write(value);
        }

        public string ReadSharedString()
        {
            return m_Reader.ReadBoolean() ? m_Reader.ReadString() : null;
        }

        public void WriteUniqueString(string value)
        {
            m_Writer.Write(value);
        }

        public string ReadUniqueString()
        {
            return m_Reader.ReadString();
        }

        public void WriteInt32(int value)
        {
            m_Writer.Write(value);
        }

        public int ReadInt32()
        {
            return m_Reader.ReadInt32();
        }

        public void WriteUInt32(uint value)
        {
            m_Writer.Write(value);
        }

        public uint ReadUInt32()
        {
            return m_Reader.ReadUInt32();
        }

        public void WriteBool(bool value)
        {
            m_Writer.Write(value);
        }

        public bool ReadBool()
        {
            return m_Reader.ReadBoolean();
        }
    }
}
