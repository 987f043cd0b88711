/*
 * Adapter exposing System.IO.BinaryReader through IBinaryReader, with no encoding of its own.
 * Numbers are read at fixed width in little-endian order, and strings with the 7-bit length prefix
 * BinaryReader uses, matching what RawBinaryWriter writes. It is the raw layer under
 * CompressingBinaryReader in the socket code.
 */
using System;
using System.IO;
using System.Text;

namespace Velletra.Base.Net
{
    public class RawBinaryReader : IBinaryReader
    {
        BinaryReader internalReader;

        /// <summary>
        /// Uses UTF-8 for chars and strings when no encoding is given.
        /// </summary>
        public RawBinaryReader(Stream stream)
        {
            internalReader = new BinaryReader(stream);
        }

        public RawBinaryReader(Stream stream, Encoding encoding)
        {
            internalReader = new BinaryReader(stream, encoding);
        }

        /// <summary>
        /// Closing the BinaryReader also closes the stream it reads. The field is cleared, so
        /// Dispose can run only once.
        /// </summary>
        public void Dispose()
        {
            internalReader.Close();
            internalReader = null;
        }

        public Stream BaseStream
        {
            get { return internalReader.BaseStream; }
        }

        /// <summary>
        /// Returns -1 at the end of the stream or when the stream cannot seek.
        /// </summary>
        public int PeekChar()
        {
            return internalReader.PeekChar();
        }

        public int Read()
        {
            return internalReader.Read();
        }

        /// <summary>
        /// May return fewer bytes than count, and 0 at the end of the stream.
        /// </summary>
        public int Read(byte[] buffer, int index, int count)
        {
            return internalReader.Read(buffer, index, count);
        }

        public int Read(char[] buffer, int index, int count)
        {
            return internalReader.Read(buffer, index, count);
        }

        public bool ReadBoolean()
        {
            return internalReader.ReadBoolean();
        }

        public byte ReadByte()
        {
            return internalReader.ReadByte();
        }

        /// <summary>
        /// Returns a shorter array, instead of throwing, when the stream ends first.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            return internalReader.ReadBytes(count);
        }

        public char ReadChar()
        {
            return internalReader.ReadChar();
        }

        public char[] ReadChars(int count)
        {
            return internalReader.ReadChars(count);
        }

        public decimal ReadDecimal()
        {
            return internalReader.ReadDecimal();
        }

        public double ReadDouble()
        {
            return internalReader.ReadDouble();
        }

        public short ReadInt16()
        {
            return internalReader.ReadInt16();
        }

        /// <summary>
        /// Throws EndOfStreamException when fewer than four bytes remain; the socket decoder checks
        /// for a full header before calling it.
        /// </summary>
        public int ReadInt32()
        {
            return internalReader.ReadInt32();
        }

        public long ReadInt64()
        {
            return internalReader.ReadInt64();
        }

        public sbyte ReadSByte()
        {
            return internalReader.ReadSByte();
        }

        public Single ReadSingle()
        {
            return internalReader.ReadSingle();
        }

        public String ReadString()
        {
            return internalReader.ReadString();
        }

        public ushort ReadUInt16()
        {
            return internalReader.ReadUInt16();
        }

        public uint ReadUInt32()
        {
            return internalReader.ReadUInt32();
        }

        public ulong ReadUInt64()
        {
            return internalReader.ReadUInt64();
        }
    }
}
