using System;
using System.IO;

namespace Velletra.Base.Net
{
    /// <summary>
    /// The reading surface shared by RawBinaryReader and the readers that wrap it.
    /// </summary>
    public interface IBinaryReader : IDisposable
    {
        Stream BaseStream { get; }
        int PeekChar();
        int Read();
        int Read(byte[] buffer, int index, int count);
        int Read(char[] buffer, int index, int count);
        bool ReadBoolean();
        byte ReadByte();
        byte[] ReadBytes(int count);
        char ReadChar();
        char[] ReadChars(int count);
        decimal ReadDecimal();
        double ReadDouble();
        short ReadInt16();
        int ReadInt32();
        long ReadInt64();
        sbyte ReadSByte();
        Single ReadSingle();
        String ReadString();
        ushort ReadUInt16();
        uint ReadUInt32();
        ulong ReadUInt64();
    }

    /// <summary>
    /// A reader that wraps another reader.
    /// </summary>
    public interface IBinaryReaderWrapper
    {
        IBinaryReader Internal { get; }
    }
}
