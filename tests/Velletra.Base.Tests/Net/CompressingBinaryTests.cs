/*
 * Checks the compressing writer and reader over raw streams. Integers are written as
 * variable-length bytes, and strings go into a bounded cache: the first time a string is written
 * it goes out as a literal, and a repeat goes out as a one-byte index. The reader has to read
 * values in the order they were written, because it rebuilds the same cache as it goes in order to
 * resolve those indices.
 */
using System.IO;
using Velletra.Base.Net;
using Xunit;

namespace Velletra.Base.Tests.Net
{
    public class CompressingBinaryTests
    {
        static void WriteAll(IBinaryWriter w)
        {
            // The repeated "hello" exercises the cache, and the other values cover unsigned,
            // signed and 64-bit integers.
            w.Write(300u); w.Write(-100); w.Write("hello"); w.Write("hello"); w.Write(42L);
        }

        [Fact]
        public void CompactEncodingIsSmallerAndReadsBack()
        {
            var raw = new MemoryStream();
            WriteAll(new RawBinaryWriter(raw));
            var ms = new MemoryStream();
            WriteAll(new CompressingBinaryWriter(new RawBinaryWriter(ms)));
            Assert.True(ms.Length < raw.Length);
            // 300u: AC 02, -100: C9 01, "hello": 0 + literal, "hello" again: cache index 1, 42L: 1 byte
            Assert.Equal(new byte[] { 0xAC, 0x02, 0xC9, 0x01, 0, 5, (byte)'h' }, ms.ToArray()[..7]);
            // The 13 bytes are 2 + 2 + 7 for the literal + 1 for the cache index + 1 for 42. Byte
            // 11 is the index 1 that refers to the cached "hello".
            Assert.Equal(13, ms.Length);
            Assert.Equal(1, ms.ToArray()[11]);

            ms.Position = 0;
            var r = new CompressingBinaryReader(new RawBinaryReader(ms));
            Assert.Equal(300u, r.ReadUInt32());
            Assert.Equal(-100, r.ReadInt32());
            Assert.Equal("hello", r.ReadString());
            Assert.Equal("hello", r.ReadString());
            Assert.Equal(42L, r.ReadInt64());
        }

        [Fact]
        public void ExtremesRoundTrip()
        {
            var ms = new MemoryStream();
            var w = new CompressingBinaryWriter(new RawBinaryWriter(ms));
            // Extremes include 63 and -64 and the largest magnitudes. Negative values use
            // -MaxValue rather than MinValue.
            w.Write(uint.MaxValue); w.Write(int.MaxValue); w.Write(-int.MaxValue); w.Write(63); w.Write(-64);
            w.Write(ulong.MaxValue); w.Write(long.MaxValue); w.Write(-long.MaxValue);
            w.Write(ushort.MaxValue); w.Write(short.MaxValue); w.Write((short)-short.MaxValue);
            ms.Position = 0;
            var r = new CompressingBinaryReader(new RawBinaryReader(ms));
            Assert.Equal(uint.MaxValue, r.ReadUInt32());
            Assert.Equal(int.MaxValue, r.ReadInt32());
            Assert.Equal(-int.MaxValue, r.ReadInt32());
            Assert.Equal(63, r.ReadInt32());
            Assert.Equal(-64, r.ReadInt32());
            Assert.Equal(ulong.MaxValue, r.ReadUInt64());
            Assert.Equal(long.MaxValue, r.ReadInt64());
            Assert.Equal(-long.MaxValue, r.ReadInt64());
            Assert.Equal(ushort.MaxValue, r.ReadUInt16());
            Assert.Equal(short.MaxValue, r.ReadInt16());
            Assert.Equal(-short.MaxValue, r.ReadInt16());
            // The reader consumes exactly the bytes that were written, with none left over.
            Assert.Equal(ms.Length, ms.Position);
        }

        [Fact]
        public void StringCacheRules()
        {
            string longText = new string('x', 65);
            var ms = new MemoryStream();
            var w = new CompressingBinaryWriter(new RawBinaryWriter(ms));
            w.Write(longText); w.Write(longText); // over 64 chars: never cached
            // Each copy takes marker 0, length 65 and 65 characters, 67 bytes, so the second copy
            // is again a literal.
            Assert.Equal(2 * 67, ms.Length);
            w.Write((string)null);                  // written as ""
            for (int i = 0; i < 300; i++)           // more strings than the 255 cache slots
                w.Write("s" + i);
            long before = ms.Length;
            // These 100 strings are among the most recent written, so each costs one byte.
            for (int i = 299; i >= 200; i--)        // still cached: one byte each
                w.Write("s" + i);
            Assert.Equal(before + 100, ms.Length);
            w.Write("s0");                          // evicted: a literal again
            // "s0" was pushed out of the cache, so it takes marker, length 2 and two characters, 4
            // bytes.
            Assert.Equal(before + 104, ms.Length);
            // Decoding has to replay the same cache evictions for the indices written above to
            // resolve.
            ms.Position = 0;
            var r = new CompressingBinaryReader(new RawBinaryReader(ms));
            Assert.Equal(longText, r.ReadString());
            Assert.Equal(longText, r.ReadString());
            Assert.Equal("", r.ReadString());
            for (int i = 0; i < 300; i++)
                Assert.Equal("s" + i, r.ReadString());
            for (int i = 299; i >= 200; i--)
                Assert.Equal("s" + i, r.ReadString());
            Assert.Equal("s0", r.ReadString());
        }
    }
}
