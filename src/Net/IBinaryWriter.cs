using System;
using System.IO;

namespace Velletra.Base.Net
{
    /// <summary>
    /// The writing surface shared by RawBinaryWriter and the writers that wrap it.
    /// </summary>
    public interface IBinaryWriter : IDisposable
    {
        Stream BaseStream { get; }
        void Flush();
        long Seek(int offset, SeekOrigin origin);
        void Write(char[] chars);
        void Write(long value);
        void Write(uint value);
        void Write(int value);
        void Write(ushort value);
        void Write(short value);
        void Write(decimal value);
        void Write(double value);
        void Write(float value);
        void Write(char value);
        void Write(string value);
        void Write(byte[] buffer);
        void Write(sbyte value);
        void Write(byte value);
        void Write(bool value);
        void Write(ulong value);
        void Write(char[] chars, int index, int count);
        void Write(byte[] buffer, int index, int count);
    }

    /// <summary>
    /// A writer that wraps another writer.
    /// </summary>
    public interface IBinaryWriterWrapper
    {
        IBinaryWriter Internal { get; }
    }
}
