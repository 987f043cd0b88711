/*
 * Checks a reader that confines an underlying binary reader to a fixed number of bytes. Reads
 * inside the span succeed, and a read that would cross its end throws SubspanExceededException
 * without consuming anything. SeekToEndOfSpan then moves the underlying reader past whatever was
 * left.
 */
using System.IO;
using Velletra.Base.Net;
using Xunit;

namespace Velletra.Base.Tests.Net
{
    public class SubspanBinaryReaderTests
    {
        /// <summary>
        /// Writes three Int32 values at bytes 0, 4 and 8 and the string from byte 12 on, then
        /// rewinds so reading starts at 0.
        /// </summary>
        static RawBinaryReader Source(out MemoryStream ms)
        {
            ms = new MemoryStream();
            var w = new RawBinaryWriter(ms);
            w.Write(11); w.Write(22); w.Write(33); w.Write("abc");
            ms.Position = 0;
            return new RawBinaryReader(ms);
        }

        [Fact]
        public void ReadsWholeSpanThenStops()
        {
            var raw = Source(out _);
            // An 8-byte span covers exactly the first two values.
            var sub = new SubspanBinaryReader(raw, 8);
            Assert.Equal(11, sub.ReadInt32());
            Assert.False(sub.IsAtEndOfSpan());
            Assert.Equal(22, sub.ReadInt32());
            Assert.True(((IBinaryReader)sub).IsAtEndOfSpan());
            Assert.Throws<SubspanExceededException>(() => sub.ReadInt32());
            Assert.Throws<SubspanExceededException>(() => sub.ReadByte());
            Assert.Throws<SubspanExceededException>(() => sub.PeekChar());
            // Both values were read, so nothing is skipped; the raw reader sits at byte 8 and the
            // third value comes next.
            sub.SeekToEndOfSpan();
            Assert.Equal(33, raw.ReadInt32());
            Assert.False(((IBinaryReader)raw).IsAtEndOfSpan());
        }

        [Fact]
        public void SkipsUnreadBytesAndGuardsStrings()
        {
            var raw = Source(out var ms);
            var sub = new SubspanBinaryReader(raw, 2);
            Assert.Throws<SubspanExceededException>(() => sub.ReadInt32());
            // The 4-byte read was refused before touching the stream.
            Assert.Equal(0, ms.Position);
            sub.SeekToEndOfSpan();
            Assert.Equal(2, ms.Position);

            ms.Position = 12;
            sub = new SubspanBinaryReader(raw, 3); // "abc" takes 4 bytes
            Assert.Throws<SubspanExceededException>(() => sub.ReadString());
            Assert.Equal(12, ms.Position);
            sub = new SubspanBinaryReader(raw, 4);
            Assert.Equal("abc", sub.ReadString());
            Assert.True(sub.IsAtEndOfSpan());
        }
    }
}
