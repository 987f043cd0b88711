/*
 * Wraps a readable stream as a read-only window of maxLen bytes that starts at the inner stream's
 * current point, with its own position starting at 0. Forward seeks read and discard bytes through
 * a pooled buffer instead of seeking the inner stream. Backward seeks throw NotSupportedException,
 * and Write and SetLength always throw.
 */
using System;
using System.IO;
using Velletra.Base.Collections;

namespace Velletra.Base.Serialization
{
	/// <summary>
	/// filters a stream to only support forward seeking.
	/// </summary>
	public class ForwardSeekableStream : Stream
	{
		private const int TMP_BUFF_SIZE = 65536;

		private readonly Stream inStream;
        private long inLength;
        /// <summary>
        /// Counts bytes consumed through this wrapper, not the inner stream's position.
        /// </summary>
        private long position;

        public override long Position
        {
            get { return position; }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public ForwardSeekableStream(Stream inStream, long maxLen) // The count of bytes that are allowed to be read starting from the position of the given stream.
        {
	        this.inStream = inStream;
	        inLength = maxLen;
        }

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			if (origin == SeekOrigin.Current && offset >= 0)
			{
                if (offset == 0)
					return position;

                // Must read from 'inStream'
                AdvanceBy(offset);

				return position;
			}

            if (origin == SeekOrigin.Begin)
			{
				var delta = offset - position;
				if (delta == 0)
				    return position;
				if (delta < 0)
					throw new NotSupportedException("ForwardSeekableStream does not support backtracking or seeking except forward.");

				// Must read from 'inStream'
				AdvanceBy(delta);

                return position;
			}

			if (origin == SeekOrigin.End)
			{
				// End-relative target: with maxLen 100 at position 30, Seek(-10, End) gives a
				// delta of 60 and advances to 90.
				var delta = (offset + inLength) - position;
				if (delta == 0)
					return position;
				if (delta < 0)
					throw new NotSupportedException("ForwardSeekableStream does not support backtracking or seeking except forward.");

				// Must read from 'inStream'
				AdvanceBy(delta);

				return position;
			}

			return position;
		}

	    private void AdvanceBy(long bytes)
	    {
		    var remainingLength = inLength - position;
		    if (remainingLength == 0)
			    return;

		    // Clamped to the bytes left in the window: at position 90 of 100, advancing 50 reads
		    // only 10. If the inner stream ends early, the loop stops and position stays short of
		    // the target.
		    var toAdvanceBy = System.Math.Min(remainingLength, bytes);

		    using (var pooled = BufferPool.Shared.Get(TMP_BUFF_SIZE))
		    {
			    while (toAdvanceBy > 0)
			    {
				    // Each pass reads at most one buffer's worth, so the cast to int cannot
				    // overflow.
				    int read = toAdvanceBy > TMP_BUFF_SIZE ? TMP_BUFF_SIZE : (int)toAdvanceBy;

				    // Must read from 'inStream'
				    int actuallyRead = inStream.Read(pooled.Buf, 0, read);
				    if (actuallyRead == 0)
					    return;

				    position += actuallyRead;
				    toAdvanceBy -= actuallyRead;
			    }
		    }
	    }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
	        var remainingLength = inLength - position;
	        if (remainingLength == 0)
		        return 0;

			// Reads are clamped to the window, so callers never get bytes past maxLen; position
			// grows only by what the inner stream actually returned.
			var toRead = System.Math.Min(remainingLength, count);

            int ret = inStream.Read(buffer, offset, (int)toRead); //Relation: Position change in bytes, = read()

			position += ret;

			return ret;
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
            // Reports the window size, not the inner stream's length.
            get { return inLength; }
        }
	}
}
