/*
 * Limits reads from an inner binary reader to a fixed-length span that starts at the stream
 * position the wrapper was created at. Each fixed-size read first checks the position plus the
 * read's byte count against the span end and throws SubspanExceededException before the inner
 * reader is touched. ReadString can only check afterwards, because its length is known only once
 * read. The extension method answers false for any reader that is not a subspan.
 */
using System;
using System.IO;

namespace Velletra.Base.Net
{
	public static class SubspanBinaryReaderExtensions
	{
		public static bool IsAtEndOfSpan(this IBinaryReader r)
		{
			if (r is SubspanBinaryReader sr)
				return sr.IsAtEndOfSpan();
			return false;
		}

	}

	public class SubspanBinaryReader : IBinaryReader, IBinaryReaderWrapper
	{
		IBinaryReader internalReader;

		readonly long startPos;
		readonly long spanLength;

		public SubspanBinaryReader(IBinaryReader internalReader, int spanLength)
		{
			this.internalReader = internalReader;
			this.spanLength = spanLength;

			// The span begins wherever the inner stream stands at this moment, so the wrapper must
			// be created right before the span's first byte.
			this.startPos = internalReader.BaseStream.Position;
		}

		public void Dispose()
		{
			internalReader.Dispose();
			internalReader = null;
		}

		public void SeekToEndOfSpan()
		{
			// Seeks from the stream start rather than from the current position, so any unread
			// bytes are skipped: startPos 100 with spanLength 20 lands on 120.
			internalReader.BaseStream.Seek(startPos + spanLength, SeekOrigin.Begin);
		}

		public Stream BaseStream => internalReader.BaseStream;

		/// <summary>
		/// Example: startPos 100, spanLength 8, position 104; ReadInt32 passes (108 is not &gt;
		/// 108), while ReadInt64 throws with "8 bytes requested, 4 bytes left in span."
		/// </summary>
		public void TestLen(int readlen)
		{
			// Uses >, so a read that ends exactly at the span end is accepted.
			if (internalReader.BaseStream.Position + readlen > (startPos + spanLength))
			{
				throw new SubspanExceededException($"{readlen} bytes requested, {(startPos + spanLength) - internalReader.BaseStream.Position} bytes left in span.");
			}
		}

		//Test seeking to end of span
		public bool IsAtEndOfSpan()
		{
			return internalReader.BaseStream.Position >= (startPos + spanLength);
		}

		#region IBinaryReader

		public int PeekChar()
		{
			// A peek asks for one byte, so at the end of the span it throws as a read does.
			TestLen(1);
			return internalReader.PeekChar();
		}

		public int Read()
		{
			TestLen(1);
			return internalReader.Read();
		}

		public int Read(byte[] buffer, int index, int count)
		{
			TestLen(count);
			return internalReader.Read(buffer, index, count);
		}

		public int Read(char[] buffer, int index, int count)
		{
			TestLen(count);
			return internalReader.Read(buffer, index, count);
		}

		public bool ReadBoolean()
		{
			TestLen(1);
			return internalReader.ReadBoolean();
		}

		public byte ReadByte()
		{
			TestLen(1);
			return internalReader.ReadByte();
		}

		public byte[] ReadBytes(int count)
		{
			TestLen(count);
			return internalReader.ReadBytes(count);
		}

		public char ReadChar()
		{
			TestLen(1);
			return internalReader.ReadChar();
		}

		public char[] ReadChars(int count)
		{
			TestLen(count);
			return internalReader.ReadChars(count);
		}

		public decimal ReadDecimal()
		{
			TestLen(16);
			return internalReader.ReadDecimal();
		}

		public double ReadDouble()
		{
			TestLen(8);
			return internalReader.ReadDouble();
		}

		public Int16 ReadInt16()
		{
			TestLen(2);
			return internalReader.ReadInt16();
		}

		public Int32 ReadInt32()
		{
			TestLen(4);
			return internalReader.ReadInt32();
		}

		public Int64 ReadInt64()
		{
			TestLen(8);
			return internalReader.ReadInt64();
		}

		public sbyte ReadSByte()
		{
			TestLen(1);
			return internalReader.ReadSByte();
		}

		public float ReadSingle()
		{
			TestLen(4);
			return internalReader.ReadSingle();
		}

		public string ReadString()
		{
			// Because the string's length prefix is read by the inner reader, the check happens
			// after the read; on overrun the stream is moved back to where the string began before
			// throwing.
			long oldpos = this.BaseStream.Position;
			string str = internalReader.ReadString();

			if (this.BaseStream.Position > (startPos + spanLength))
			{
				this.BaseStream.Seek(oldpos, SeekOrigin.Begin);
				throw new SubspanExceededException("String read exceeded span length.");
			}
			return str;
		}

		public ushort ReadUInt16()
		{
			TestLen(2);
			return internalReader.ReadUInt16();
		}

		public uint ReadUInt32()
		{
			TestLen(4);
			return internalReader.ReadUInt32();
		}

		public ulong ReadUInt64()
		{
			TestLen(8);
			return internalReader.ReadUInt64();
		}

		#endregion IBinaryReader

		public IBinaryReader Internal => internalReader;
	}

	public class SubspanExceededException : Exception
	{
		public SubspanExceededException(string msg)
			: base("BinaryReader Sub-Section read exceeded: " + msg)
		{ }
	}
}
