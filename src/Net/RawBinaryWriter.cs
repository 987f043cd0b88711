/*
 * Adapter exposing System.IO.BinaryWriter through IBinaryWriter. Every value is written at its
 * fixed width in little-endian order, and strings carry BinaryWriter's 7-bit encoded byte-length
 * prefix. NetGlobSocket writes its 8-byte message header through it directly and wraps it in
 * CompressingBinaryWriter for payloads.
 */
using System.IO;
using System.Text;

namespace Velletra.Base.Net
{
    public class RawBinaryWriter : IBinaryWriter
    {
        System.IO.BinaryWriter internalWriter;

        /// <summary>
        /// Encodes chars and strings as UTF-8 when no encoding is given.
        /// </summary>
        public RawBinaryWriter(System.IO.Stream stream)
        {
            internalWriter = new System.IO.BinaryWriter(stream);
        }

        public RawBinaryWriter(System.IO.Stream stream, System.Text.Encoding encoding)
        {
            internalWriter = new System.IO.BinaryWriter(stream, encoding);
        }

        /// <summary>
        /// The null-conditional call lets Dispose run twice. Closing the BinaryWriter also closes
        /// the stream.
        /// </summary>
        public void Dispose()
        {
            internalWriter?.Close();
            internalWriter = null;
        }

        public System.IO.Stream BaseStream
        {
            get { return internalWriter.BaseStream; }
        }

        public void Flush()
        {
            internalWriter.Flush();
        }

        /// <summary>
        /// Returns the new position; the writer flushes any buffered data before moving.
        /// </summary>
        public long Seek(int offset, System.IO.SeekOrigin origin)
        {
            return internalWriter.Seek(offset, origin);
        }

        public void Write(char[] chars)
        {
            internalWriter.Write(chars);
        }

        public void Write(long value)
        {
            internalWriter.Write(value);
        }

        public void Write(uint value)
        {
            internalWriter.Write(value);
        }

        /// <summary>
        /// Always four bytes; for example, 300 becomes 2C 01 00 00, unlike the one-to-five byte
        /// form of CompressingBinaryWriter.
        /// </summary>
        public void Write(int value)
        {
            internalWriter.Write(value);
        }

        public void Write(ushort value)
        {
            internalWriter.Write(value);
        }

        public void Write(short value)
        {
            internalWriter.Write(value);
        }

        public void Write(decimal value)
        {
            internalWriter.Write(value);
        }

        public void Write(double value)
        {
            internalWriter.Write(value);
        }

        public void Write(float value)
        {
            internalWriter.Write(value);
        }

        public void Write(char value)
        {
            internalWriter.Write(value);
        }

        /// <summary>
        /// A null string throws ArgumentNullException here, which is why CompressingBinaryWriter
        /// substitutes an empty string first.
        /// </summary>
        public void Write(string value)
        {
            internalWriter.Write(value);
        }

        public void Write(byte[] buffer)
        {
            internalWriter.Write(buffer);
        }

        public void Write(sbyte value)
        {
            internalWriter.Write(value);
        }

        public void Write(byte value)
        {
            internalWriter.Write(value);
        }

        public void Write(bool value)
        {
            internalWriter.Write(value);
        }

        public void Write(ulong value)
        {
            internalWriter.Write(value);
        }

        public void Write(char[] chars, int index, int count)
        {
            internalWriter.Write(chars, index, count);
        }

        public void Write(byte[] buffer, int index, int count)
        {
            internalWriter.Write(buffer, index, count);
        }
    }
}
