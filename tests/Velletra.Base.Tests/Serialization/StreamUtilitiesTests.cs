/*
 * Checks the stream wrappers and helpers. ForwardSeekableStream allows only forward seeks within a
 * given length. SplitStream copies every byte it passes, read or skipped, to each output. The
 * copy, file and terminator helpers move exactly the requested bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Velletra.Base.Serialization;
using Xunit;

namespace Velletra.Base.Tests.Serialization
{
    public class StreamUtilitiesTests
    {
        /// <summary>
        /// Each byte equals its index, so a value read back shows the position it came from.
        /// </summary>
        static readonly byte[] Bytes = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();

        [Fact]
        public void ForwardSeekableStreamOnlyMovesForward()
        {
            // The second argument is the length the wrapper treats as its end; seeks and reads
            // stop there.
            var s = new ForwardSeekableStream(new MemoryStream(Bytes), 100);
            Assert.Equal(10, s.Seek(10, SeekOrigin.Begin));
            Assert.Equal(10, s.ReadByte());
            // Backward moves through Seek or Position throw NotSupportedException, while forward
            // ones work.
            Assert.Throws<NotSupportedException>(() => s.Seek(5, SeekOrigin.Begin));
            Assert.Throws<NotSupportedException>(() => s.Position = 0);
            // The read at 10 left the position at 11, and 11 + 9 gives 20.
            Assert.Equal(20, s.Seek(9, SeekOrigin.Current));
            // End-relative seeks count from the given length: 100 - 10 = 90.
            Assert.Equal(90, s.Seek(-10, SeekOrigin.End));
            Assert.Equal(90, s.ReadByte());
            Assert.Equal(100, s.Seek(50, SeekOrigin.Current)); // stops at the length

            var capped = new ForwardSeekableStream(new MemoryStream(Bytes), 30);
            var buf = new byte[100];
            // With length 30, a read asking 100 gives 30 bytes and the next gives 0, though the
            // inner stream holds 100.
            Assert.Equal(30, capped.Read(buf, 0, 100));
            Assert.Equal(0, capped.Read(buf, 0, 100));
        }

        [Fact]
        public void SplitStreamCopiesWhatIsReadAndSkipped()
        {
            var o1 = new MemoryStream();
            var o2 = new MemoryStream();
            var s = new SplitStream(new MemoryStream(Bytes), 100, o1, o2);
            var buf = new byte[30];
            Assert.Equal(30, s.Read(buf, 0, 30));
            Assert.Equal(60, s.Seek(60, SeekOrigin.Begin)); // skipped bytes still reach the outputs
            Assert.Throws<NotSupportedException>(() => s.Seek(10, SeekOrigin.Begin));
            Assert.Throws<NotSupportedException>(() => s.Seek(-10, SeekOrigin.Current));
            // Seeking to the end passes the remaining 40 bytes through too, so both outputs end up
            // with all 100.
            Assert.Equal(100, s.Seek(0, SeekOrigin.End));
            Assert.Equal(0, s.Read(buf, 0, 30));
            Assert.Equal(Bytes, o1.ToArray());
            Assert.Equal(Bytes, o2.ToArray());
        }

        [Fact]
        public async Task StreamToStreamCopiesAllBytes()
        {
            var sync = new MemoryStream();
            new MemoryStream(Bytes).StreamToStreamSync(sync);
            Assert.Equal(Bytes, sync.ToArray());
            var async = new MemoryStream();
            await new MemoryStream(Bytes).StreamToStreamAsync(async, null);
            Assert.Equal(Bytes, async.ToArray());

            var capped = new MemoryStream();
            // Only the first 40 of the 100 bytes are copied, for both the sync and the async
            // variant.
            new MemoryStream(Bytes).StreamToStreamSyncWithMaxLength(capped, 40);
            Assert.Equal(Bytes.Take(40), capped.ToArray());
            capped = new MemoryStream();
            await new MemoryStream(Bytes).StreamToStreamAsyncWithMaxLength(capped, 40, null);
            Assert.Equal(Bytes.Take(40), capped.ToArray());
            Assert.Equal(Bytes, await new BufferedStream(new MemoryStream(Bytes)).GetStreamByteBufferAsync(0, null));
        }

        [Fact]
        public async Task FileToBytesReadsFileOrGivesNull()
        {
            string fn = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(fn, Bytes);
                Assert.Equal(Bytes, StreamExtensions.FileToBytes(fn).ToArray());
                Assert.Equal(Bytes, (await StreamExtensions.FileToBytesAsync(fn)).ToArray());
            }
            finally { File.Delete(fn); }
            // Once the file is deleted, FileToBytes gives null instead of throwing.
            Assert.Null(StreamExtensions.FileToBytes(fn));
        }

        [Fact]
        public void ReadBytesUntilAsAsciiStopsAtTerminator()
        {
            var r = new BinaryReader(new MemoryStream(Encoding.ASCII.GetBytes("key;value")));
            Assert.Equal("key", r.ReadBytesUntilAsAscii((byte)';'));
            // The rest, "value", has no terminator, so the read reaches end of stream and throws.
            Assert.Throws<EndOfStreamException>(() => r.ReadBytesUntilAsAscii((byte)';'));
        }
    }
}
