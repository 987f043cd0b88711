using Velletra.Base.Core;
using Velletra.Base.Net;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Velletra.Base.Serialization
{
	/// <summary>
	/// Keeps a stack of versions so nested sections can carry their own version header.
	/// </summary>
	public class VersionedBinaryReader : RawBinaryReader
	{
		public Stack<Version> FileVersion { get; private set; } = new Stack<Version>();

		public VersionedBinaryReader(Stream input)
			: base(input)
		{
			InitializeVersion();
		}

		public VersionedBinaryReader(Stream input, System.Text.Encoding encoding)
			: base(input, encoding)
		{
			InitializeVersion();
		}
		protected VersionedBinaryReader(Stream input, bool readVersion)
			: base(input)
		{
			if(readVersion)
				InitializeVersion();
		}

		protected VersionedBinaryReader(Stream input, System.Text.Encoding encoding, bool readVersion)
			: base(input, encoding)
		{
			if (readVersion)
				InitializeVersion();
		}

		/// <summary>
		/// Reads an optional header: an 8-byte marker followed by the version. Without a recognised
		/// marker it rewinds and pushes 0.0. The stream must support Position, Length and Seek.
		/// </summary>
		private void InitializeVersion()
		{
			var v = new Version(0, 0);

			long orig = BaseStream.Position;

			try
			{
				// The header is only attempted when at least 9 bytes remain.
				if (orig + 9 <= BaseStream.Length)
				{
					var magicNumber = ReadUInt64();
					if (magicNumber == VersionedBinaryCommon.VersionedFileMagicNumberStringEncoded)
					{
						v = new Version(ReadString());
					}
					else if (magicNumber == VersionedBinaryCommon.VersionedFileMagicNumberIntEncoded)
					{
						var major = this.ReadInt32();
						var minor = this.ReadInt32();
						var build = this.ReadInt32();
						var revision = this.ReadInt32();
						// A value of -1 means the component was unset, matching System.Version's
						// default for Build and Revision.
						if (revision != -1)
							v = new Version(major, minor, build, revision);
						else if (build != -1)
							v = new Version(major, minor, build);
						else
							v = new Version(major, minor);
					}
					else if (magicNumber == VersionedBinaryCommon.VersionedFileMagicNumberSingleShort)
					{
						v = new Version(ReadInt16(), 0);
					}
					else
						BaseStream.Seek(-8, SeekOrigin.Current);
				}
			}
			//We literally ran out of bytes.  We didn't actually get anything.
			catch (EndOfStreamException)
			{
				BaseStream.Seek(orig, SeekOrigin.Begin);
			}
			//Something odd happened from the connection.  We failed on the connection to read the data from the stream.  We should cut off
			//reading and processing forever in this case.
			catch (IOException)
			{
				// A null version is pushed, and the comparison helpers then treat the reader as
				// having no version.
				v = null;
			}
			//We did read something, but it just didn't match.  We limited the amount of bytes read.  Back it up and proceed as normal.
			//since we read in chunks of 16 bytes at a time, we likely read too much data.  We read out some data but decided in the end that we shouldn't
			//have- so we should just seek back.
			catch (FormatException)
			{
				v = null;
				BaseStream.Seek(-8, SeekOrigin.Current);
			}

			FileVersion.Push(v);
		}

		/// <summary>
		/// The caller must dispose the result to pop the version again. Pushes and pops must nest.
		/// </summary>
		public IDisposable PushVersion()
		{
			InitializeVersion();
			return new DelegatedDisposalHelper(() => this.FileVersion.Pop());
		}
	}

	/// <summary>
	/// A reader that reads a 2-byte version number.
	/// </summary>
	public class VersionedBinaryReaderShortVersion : VersionedBinaryReader
	{
		public VersionedBinaryReaderShortVersion(Stream input) : base(input, false)
		{
			// The header is a bare Int16 with no marker.
			var v = new Version(ReadInt16(), 0);
			FileVersion.Push(v);
		}
		public VersionedBinaryReaderShortVersion(Stream input, System.Text.Encoding encoding) : base(input, encoding, false)
		{
			var v = new Version(ReadInt16(), 0);
			FileVersion.Push(v);
		}

	}

	/// <summary>
	/// A reader that reads a 4-int version number.
	/// </summary>
	public class VersionedBinaryReaderFourIntVersion : VersionedBinaryReader
	{
		/// <summary>
		/// The header is four bare Int32 values with no marker, and -1 marks an unset component.
		/// </summary>
		public VersionedBinaryReaderFourIntVersion(Stream input) : base(input, false)
		{
			ReadVersion();
		}
		public VersionedBinaryReaderFourIntVersion(Stream input, System.Text.Encoding encoding) : base(input, encoding, false)
		{
			ReadVersion();
		}

		void ReadVersion()
		{
			var major = this.ReadInt32();
			var minor = this.ReadInt32();
			var build = this.ReadInt32();
			var revision = this.ReadInt32();

			Version v;
			if (revision != -1)
				v = new Version(major, minor, build, revision);
			else if (build != -1)
				v = new Version(major, minor, build);
			else
				v = new Version(major, minor);

			
			FileVersion.Push(v);
		}

	}
}
