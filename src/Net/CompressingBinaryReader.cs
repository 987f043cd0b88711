/*
 * Wraps another binary reader and passes most reads straight through, but decodes 16-, 32- and
 * 64-bit integers as variable-length groups of 7 bits, and strings as either inline text or an
 * index into a cache of recent strings. Each integer byte carries a continuation flag in its top
 * bit. The signed forms use bit 0 of the first byte for the sign, which leaves 6 value bits in
 * that byte. The string cache changes with every string read, so a reader decodes correctly only
 * when it sees the strings in the order they were written.
 */
using System;
using System.IO;
using Velletra.Base.Collections;

namespace Velletra.Base.Net
{
	/// <summary>
	/// A BinaryReader which is able to read compressed-integer values encoded by its "Write(int)" function.
	/// </summary>
	public class CompressingBinaryReader : IBinaryReader, IDisposable, IBinaryReaderWrapper
	{
		IBinaryReader internalReader;
		/// <summary>
		/// Holds up to 255 strings, one for each nonzero code byte that ReadString can meet; the
		/// constructors can share it with other readers.
		/// </summary>
		LRUCache<string> lruStrings;

		public CompressingBinaryReader(IBinaryReader internalReader)
		{
			this.internalReader = internalReader;
			lruStrings = new LRUCache<string>(255);
		}

		public CompressingBinaryReader(IBinaryReader internalReader, LRUCache<string> sharedCache)
		{
			this.internalReader = internalReader;
			if (sharedCache != null)
			{
				this.lruStrings = sharedCache;
			}
			else
			{
				lruStrings = new LRUCache<string>(255);
			}
		}

		/// <summary>
		/// Borrows the other reader's string cache, so a string cached through either reader can be
		/// referenced through both.
		/// </summary>
		public CompressingBinaryReader(IBinaryReader internalReader, CompressingBinaryReader sharedCache)
		{
			this.internalReader = internalReader;
			if (sharedCache != null)
			{
				lruStrings = sharedCache.lruStrings;
			}
			else
			{
				lruStrings = new LRUCache<string>(255);
			}
		}
		
		public void Dispose()
		{
			// After this the wrapper holds no reader, so any later read through it throws.
			internalReader.Dispose();
			internalReader = null;
		}
		
		public Stream BaseStream { get {return internalReader.BaseStream;} }
		
		public IBinaryReader Internal { get {return internalReader;} }
		
		public int PeekChar() { return internalReader.PeekChar(); }
		public int Read() { return internalReader.Read(); }
		public int Read(byte[] buffer, int index, int count) { return internalReader.Read(buffer, index, count); }
		public int Read(char[] buffer, int index, int count) { return internalReader.Read(buffer, index, count); }
		
		public bool ReadBoolean() { return internalReader.ReadBoolean(); }
		public byte ReadByte() { return internalReader.ReadByte(); }
		public sbyte ReadSByte() { return internalReader.ReadSByte(); }
		public byte[] ReadBytes(int count) { return internalReader.ReadBytes(count); }
		public char ReadChar() { return internalReader.ReadChar(); }
		public char[] ReadChars(int count) { return internalReader.ReadChars(count); }
		public decimal ReadDecimal() { return internalReader.ReadDecimal(); }
		public double ReadDouble() { return internalReader.ReadDouble(); }
		public float ReadSingle() { return internalReader.ReadSingle(); }
		
		public Int16 ReadInt16()
		{
			// The first byte holds the sign in bit 0 and value bits 0 to 5 in bits 1 to 6; each
			// further byte adds 7 bits above those already read. Example: 0x82 0x01 gives sign 0
			// and 0x02 >> 1 = 1, then 1 << 6 = 64 is added, so the result is 65.
			byte v = internalReader.ReadByte();
			bool sgn = (v & 0x01) != 0;
			UInt16 rv = (UInt16)((v & 0x7E) >> 1);
			for (int i = 0; i < 8; i++)
			{
				if ((v & 0x80) == 0)
					break;
				
				v = internalReader.ReadByte();
				rv |= (UInt16)((v & 0x7F) << (6 + 7*i));
			}
			if (!sgn)
				return (Int16)rv;
			else
				return (Int16)(-rv);
		}
		
		public UInt16 ReadUInt16()
		{
			byte v = internalReader.ReadByte();
			UInt16 rv = (UInt16)(v & 0x7F);
			for (int i = 0; i < 4; i++)
			{
				if ((v & 0x80) == 0)
					break;
				
				v = internalReader.ReadByte();
				rv |= (UInt16)((v & 0x7F) << (7 + 7*i));
			}
			return rv;
		}
		
		public Int32 ReadInt32()
		{
			// Same layout as ReadInt16, with up to 8 continuation bytes. Example: the single byte
			// 0x07 has bit 0 set and 0x06 >> 1 = 3, giving -3.
			UInt32 v = internalReader.ReadByte();
			bool sgn = (v & 0x01) != 0;
			UInt32 rv = (v & 0x7E) >> 1;
			for (int i = 0; i < 8; i++)
			{
				if ((v & 0x80) == 0)
					break;

				v = internalReader.ReadByte();
				rv |= (v & 0x7F) << (6 + 7*i);
			}
			if (!sgn)
				return (Int32)rv;
			else
				return -(Int32)rv;
		}
		
		public UInt32 ReadUInt32()
		{
			// In the unsigned form the first byte gives the low 7 bits and each continuation byte
			// adds 7 more. Example: 0x85 0x01 gives 5 | (1 << 7) = 133.
			UInt32 v = internalReader.ReadByte();
			UInt32 rv = v & 0x7F;
			for (int i = 0; i < 4; i++)
			{
				if ((v & 0x80) == 0)
					break;

				v = internalReader.ReadByte();
				rv |= (v & 0x7F) << (7 + 7*i);
			}
			return rv;
		}

		public Int64 ReadInt64()
		{
			UInt64 v = internalReader.ReadByte();
			bool sgn = (v & 0x01) != 0;
			UInt64 rv = (v & 0x7E) >> 1;
			for (int i = 0; i < 9; i++)
			{
				if ((v & 0x80) == 0)
					break;

				v = internalReader.ReadByte();
				rv |= (v & 0x7F) << (6 + 7*i);
			}
			if (!sgn)
				return (Int64)rv;
			else
				return -(Int64)rv;
		}
		
		public UInt64 ReadUInt64()
		{
			UInt64 v = internalReader.ReadByte();
			UInt64 rv = v & 0x7F;
			for (int i = 0; i < 9; i++)
			{
				if ((v & 0x80) == 0)
					break;

				v = internalReader.ReadByte();
				rv |= (v & 0x7F) << (7 + 7*i);
			}
			return rv;
		}
		
		public string ReadString()
		{ 
			// Code 0 means the string follows inline; any other code n refers to cache entry n -
			// 1.
			byte code = internalReader.ReadByte();
			if (code == 0)
			{
				string s = internalReader.ReadString();
				// Only strings of 64 chars or fewer enter the cache, so writing must follow the
				// same limit or later codes point at the wrong entries.
				if (s.Length <= 64)
				{ lruStrings.Store(s); }
				
				return s;
			}
			else
			{
				lruStrings.MoveToLast((byte)(code - 1));
				return lruStrings.Lookup((byte)(code - 1));
			}
		}
	}
}
