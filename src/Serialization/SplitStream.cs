/*
 * Wraps a source stream as a read-only stream that copies every byte it consumes to each of
 * several output streams, stopping at a given length. Reads and forward seeks both pull bytes from
 * the source and write them to the outputs, so skipped data still reaches the outputs. The
 * position field counts the bytes consumed and is bounded by inLength in both paths. Any seek that
 * would move backward throws NotSupportedException.
 */
using Velletra.Base.Collections;
using System;
using System.IO;
using System.Linq;

namespace Velletra.Base.Serialization
{
    public class SplitStream : Stream
    {
        private readonly Stream inStream;
        /// <summary>
        /// Upper bound on bytes taken from inStream; once position reaches it Read returns 0, even
        /// if the source has more.
        /// </summary>
        private readonly long inLength;
        private readonly Stream[] outStreams;
        /// <summary>
        /// Bytes consumed from inStream through this wrapper; Read and AdvanceBy add to it, and
        /// both clamp so it does not pass inLength.
        /// </summary>
        private long position;
        public const int BYTES_READSIZE = 1024 * 64;

        public SplitStream(Stream inStream, long inLength, params Stream[] outStreams)
        {
            this.inStream = inStream;
            this.inLength = inLength;
            this.outStreams = outStreams;
        }

        /// <summary>
        /// Flushes only the outputs, since the source is only read from.
        /// </summary>
        public override void Flush()
        {
            foreach (var s in outStreams)
            {
                s.Flush();
            }
        }

        /// <summary>
        /// Every origin becomes a forward byte count from position: zero returns at once, a
        /// negative count throws, and a positive count goes to AdvanceBy.
        /// </summary>
        public override long Seek(long offset, SeekOrigin origin)
        {
            if (origin == SeekOrigin.Current)
            {
                if (offset == 0)
                    return position;

                if (offset < 0)
                    throw new NotSupportedException("SplitStream does not support backtracking or seeking except forward.");

                AdvanceBy(offset);
                return this.position;
            }
            else if (origin == SeekOrigin.Begin)
            {
                // Example: at position 100, Seek(150, Begin) gives 50, and those 50 bytes are read
                // and copied to the outputs.
                var bytes = offset - position;
                if (bytes == 0)
                    return position;

                if (bytes < 0)
                    throw new NotSupportedException("SplitStream does not support backtracking or seeking except forward.");

                AdvanceBy(bytes);
                return this.position;
            }
            else if (origin == SeekOrigin.End)
            {
                // The offset counts from inLength, not from the source's own length: with inLength
                // 200 at position 100, Seek(-10, End) advances 90 bytes.
                var bytes = offset + inLength - position;
                if (bytes == 0)
                    return position;

                if (bytes < 0)
                    throw new NotSupportedException("SplitStream does not support backtracking or seeking except forward.");

                AdvanceBy(bytes);
                return this.position;
            }

            // Reached only for an origin outside SeekOrigin's values, and the position is returned
            // unchanged.
            return position;
        }

        /// <summary>
        /// Reads and forwards the skipped bytes in chunks of at most BYTES_READSIZE. The count is
        /// clamped to what remains before inLength, and an early end of source stops it short,
        /// leaving position at what was actually read.
        /// </summary>
        private void AdvanceBy(long bytes)
        {
            var totalBytesToAdvance = this.inLength - this.position;
            if (totalBytesToAdvance == 0)
                return;

            var advance = System.Math.Min(totalBytesToAdvance, bytes);
            using (var readBuffer = BufferPool.Shared.Get(BYTES_READSIZE))
            {
                while (advance > 0)
                {
                    int advanceThisTime = (int)(advance > BYTES_READSIZE ? BYTES_READSIZE : advance);
                    var readBytes = inStream.Read(readBuffer.Buf, 0, advanceThisTime);
                    if (readBytes == 0)
                        return;

                    this.position += readBytes;
                    foreach (var s in outStreams)
                        s.Write(readBuffer.Buf, 0, readBytes);

                    advance -= readBytes;
                }
            }
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var maxBytes = this.inLength - this.position;
            if (maxBytes == 0)
                return 0;

            // Clamping to the bytes left keeps position within inLength; the int cast holds
            // because the minimum cannot exceed count.
            var canRead = System.Math.Min(maxBytes, count);
            var readBytes = inStream.Read(buffer, offset, (int)canRead);
            this.position += readBytes;

            // Only the bytes the source actually returned are copied, which may be fewer than were
            // asked for.
            foreach (var s in outStreams)
                s.Write(buffer, offset, readBytes);

            return readBytes;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        public override bool CanRead
        {
            get { return inStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return inStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { return inLength; }
        }

        public override long Position
        {
            get
            {
                // Reports the source's position rather than the counted position field.
                return inStream.Position;
            }
            set
            {
                // Goes through Seek, so only forward moves are accepted and the skipped bytes are
                // copied to the outputs.
                this.Seek(value, SeekOrigin.Begin);
            }
        }
    }
}
