using Velletra.Base.Net;
using System;

namespace Velletra.Base.Serialization
{
	/// <summary>
	/// Versioned binary
	/// You can write a version number to a binary reader and that combined with another number
	/// will determine an easy way to determine what fields you should read / write depending on what stage
	/// the writer was at.
	/// This is just generalized stuff that those classes use to speed that along.
	/// </summary>
	public static class VersionedBinaryCommon
	{
		//https://en.wikipedia.org/wiki/List_of_file_signatures For a TON of other magic numbers

		/// <summary>
		/// You can check binary reader and writer streams to see if they are these types.
		/// </summary>
		public const ulong VersionedFileMagicNumberStringEncoded = 0xFEED_D00F_DEAD_DEAD;
		/// <summary>
		/// Three marker values written ahead of a version, one for each encoding.
		/// </summary>
		public const ulong VersionedFileMagicNumberIntEncoded = 0xFEED_D00F_3579_2478;
		public const ulong VersionedFileMagicNumberSingleShort = 0xFEED_D00F_BFFB_FF00;

		/// <summary>
		/// Finds a versioned stream in the stack.  We consider a stream to be versioned IntEncoded / null, if it isn't wrapped within the reader.  
		/// We keep using the wrapped stream while it is in fact wrapped.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		public static VersionedBinaryReader FindVersionedInReaderStack(IBinaryReader reader)
		{
			// Walks down through the wrapper chain. The first non-wrapper that is not versioned
			// ends the search with null.
			for (; reader != null; reader = (reader as IBinaryReaderWrapper)?.Internal)
			{
				if (reader is VersionedBinaryReader vbr) return vbr;

				if (!(reader is IBinaryReaderWrapper))
					return null;
			}

			return null;
		}

		public static VersionedBinaryWriter FindVersionedInWriterStack(IBinaryWriter writer)
		{
			for (; writer != null; writer = (writer as IBinaryWriterWrapper)?.Internal)
			{
				if (writer is VersionedBinaryWriter vbw) return vbw;

				if (!(writer is IBinaryWriterWrapper))
					break;
			}

			//We've reached the bottom of the stack.  We had no valid version source.
			return null;
		}

		/// <summary>
		/// Given some reader, this version tape will start to include the version of the stream that the writer would have read that the numbers belong to.
		/// 
		/// The efficiency of this should be 'reasonable'.
		/// 64-bit comparisons should be ~2-3 cycles.
		/// Version number encodings are are 5 + 4*7 = 33 for max, but most likely ~ 20 bytes, which is a few cycles to read.
		/// And then reading this once every packet or every sub-packet should be typical.
		/// 
		/// I'd call this 'reasonable'.
		/// 
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="v"></param>
		/// <returns></returns>
		public static bool VersionEquals(this IBinaryReader reader, Version v)
		{
			var vbr = FindVersionedInReaderStack(reader);
			// With no versioned reader in the stack, every comparison here returns false.
			return vbr != null && vbr.FileVersion.Peek() == v;
		}

		public static bool VersionAtOrAbove(this IBinaryReader reader, Version v)
        {
			var vbr = FindVersionedInReaderStack(reader);
			return vbr != null && vbr.FileVersion.Peek() >= v;
		}

		public static bool VersionBetween(this IBinaryReader reader, Version vMinInclusive, Version vMaxExclusive)
		{
			var vbr = FindVersionedInReaderStack(reader);
			return vbr != null && vbr.FileVersion.Peek() >= vMinInclusive && vbr.FileVersion.Peek() < vMaxExclusive;
		}

		public static bool VersionBelow(this IBinaryReader reader, Version v)
		{
			var vbr = FindVersionedInReaderStack(reader);
			return vbr != null && vbr.FileVersion.Peek() < v;
		}
			/// <summary>
			/// Compare with greater than or equal to a version.
			/// </summary>
			/// <param name="writer"></param>
			/// <param name="v"></param>
			/// <returns></returns>
		public static bool VersionAtOrAbove(this IBinaryWriter writer, Version v)
		{
			var vbw = FindVersionedInWriterStack(writer);
			return vbw != null && vbw.WriteVersion.Peek() >= v;
		}

		/// <summary>
		/// Pushes the version the writer needs to write onto the stream so that the reader can determine what version the writer has.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		public static IDisposable PushVersion(this IBinaryReader reader)
		{
			// Returns null when no versioned reader is found, and a using block accepts that null.
			return FindVersionedInReaderStack(reader)?.PushVersion();
		}

		/// <summary>
		/// Pushes the version the writer needs to write onto the stream so that the reader can determine what version the writer has.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="v"></param>
		/// <returns></returns>
		public static IDisposable PushVersion(this IBinaryWriter writer, Version v)
		{
			//Search the stack for a versioned.  If we can't find it, return null.
			return FindVersionedInWriterStack(writer)?.PushVersion(v);
		}

		/// <summary>
		/// Try to read the version from the stream and return whatever it is if we could find it.  This is
		/// a way to test to see if a writer wrote past a certain version.
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		public static Version PeekVersion(this IBinaryReader reader)
		{
			// Falls back to 0.0 when there is no versioned reader or its stored version is null.
			return FindVersionedInReaderStack(reader)?.FileVersion?.Peek() ?? new Version(0, 0);
		}
	}
}
