using System.Collections;
using System.Collections.Generic;
using Velletra.Base.Core;

// This pattern suggests a simple, one-use return suitable for 99% of cases
// do not use it to build multi-thread-shared structures
namespace Velletra.Base.Collections
{
	public class PooledBuffer : IPooledBuffer
	{
		readonly BufferPool pool;
		public byte[] Buf { get; }

		public PooledBuffer(BufferPool pool, int len)
		{
			this.pool = pool;
			// The length is fixed when created, and Release files the buffer under that length.
			Buf = new byte[len];
		}

		public void Dispose()
		{
			// Disposing twice pushes the buffer only once, since Release skips a buffer already
			// waiting in the pool.
			pool.Release(this);
		}
	}

	// Will return byte[]'s from the pool--but if they're not returned they don't hurt anyone
	public class BufferPool
	{
		public static BufferPool Shared { get; } = new BufferPool();

		// Buf must not be in use after it is released
		// their memory will just exist for the future in the categorized locations
		Dictionary<int, Stack<PooledBuffer>> available = new Dictionary<int, Stack<PooledBuffer>>();
		public IPooledBuffer Get(int len)
		{
			lock (this)
			{
				// Whatever size you ask for, that's what we give you
				if (!available.ContainsKey(len) || available[len].Count == 0)
					// Dispose returns it to the pool
					return new PooledBuffer(this, len);

				// Reused buffers still hold the bytes from their last use; they are not cleared.
				return available[len].Pop(); // Pool of this length has Resources
			}
		}

		internal void Release(PooledBuffer pb)
		{
			lock (this)
			{
				// Is there a group yet?
				if (!available.ContainsKey(pb.Buf.Length))
					available.Add(pb.Buf.Length, new Stack<PooledBuffer>());

				// Stack next waiting resource of this length to be restocked
				if (!available[pb.Buf.Length].Contains(pb))
					available[pb.Buf.Length].Push(pb);
			}
		}

		// We don't have TTL/cleanup logic, so call this to drop pooled buffers
		public void Flush()
		{
			lock (this)
			{
				// Remove everything in every group
				foreach (var v in available)
					v.Value.Clear();
				// Buffers that are out on loan when Flush runs are still added back to the pool
				// when they are disposed.
				available.Clear();
			}
		}
	}
}
