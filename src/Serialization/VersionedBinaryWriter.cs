using Velletra.Base.Core;
using Velletra.Base.Net;
using System;
using System.Collections.Generic;
using System.Text;

namespace Velletra.Base.Serialization
{
	/// <summary>
	/// Writes a version header when constructed and again for each PushVersion, matching what
	/// VersionedBinaryReader reads.
	/// </summary>
	public class VersionedBinaryWriter : RawBinaryWriter
	{
		public Stack<Version> WriteVersion { get; private set; } = new Stack<Version>();

		/// <summary>
		/// Constructs a new versioned binary writer with the a version.  This will write the version to the stream.
		/// </summary>
		/// <param name="output"></param>
		/// <param name="writeVersion"></param>
		public VersionedBinaryWriter(System.IO.Stream output, Version writeVersion)
			: base(output)
		{

			WriteVersion.Push(writeVersion);
			WriteVersionToStream(writeVersion);
		}

		/// <summary>
		/// Constructs a new versioned binary writer with the a version.  This will write the version to the stream.
		/// </summary>
		/// <param name="output"></param>
		/// <param name="writeVersion"></param>
		public VersionedBinaryWriter(System.IO.Stream output, System.Text.Encoding encoding, Version writeVersion)
			: base(output, encoding)
		{

			WriteVersion.Push(writeVersion);
			WriteVersionToStream(writeVersion);
		}

		/// <summary>
		/// Constructs a new versioned binary writer with the a version.  This will write the version to the stream.
		/// </summary>
		/// <param name="output"></param>
		/// <param name="writeVersion"></param>
		protected VersionedBinaryWriter(System.IO.Stream output, Version writeVersion, bool writeVersionToStream)
			: base(output)
		{

			WriteVersion.Push(writeVersion);
			if (writeVersionToStream)
				WriteVersionToStream(writeVersion);
		}

		/// <summary>
		/// Constructs a new versioned binary writer with the a version.  This will write the version to the stream.
		/// </summary>
		/// <param name="output"></param>
		/// <param name="writeVersion"></param>
		protected VersionedBinaryWriter(System.IO.Stream output, System.Text.Encoding encoding, Version writeVersion, bool writeVersionToStream)
			: base(output, encoding)
		{

			WriteVersion.Push(writeVersion);
			if (writeVersionToStream)
				WriteVersionToStream(writeVersion);
		}
		private void WriteVersionToStream(Version v)
		{
			//Can be null!  This happens since the base binary writer needs to serialize certain functions before we have a version!
			if (WriteVersion != null)
			{
				if (v.Major >= short.MaxValue || v.Major < 0 || v.Minor != 0 || v.Build != -1 || v.Revision != -1)
				{
					Write(VersionedBinaryCommon.VersionedFileMagicNumberIntEncoded);
					Write(v.Major);
					Write(v.Minor);
					Write(v.Build);
					Write(v.Revision);
				}
				else
				{
					Write(VersionedBinaryCommon.VersionedFileMagicNumberSingleShort);
					Write((short)v.Major);
				}
			}
		}

		/// <summary>
		/// The returned handle pops the version. It must be disposed in reverse order of pushing.
		/// </summary>
		public IDisposable PushVersion(Version v)
		{
			WriteVersion.Push(v);
			WriteVersionToStream(v);
			return new DelegatedDisposalHelper(() => this.WriteVersion.Pop());
		}
	}

	/// <summary>
	/// A writer that writes a 2-byte version number.
	/// </summary>
	public class VersionedBinaryWriterShortVersion : VersionedBinaryWriter
	{
		/// <summary>
		/// Only the Int16 is written, with no marker. Major values outside the short range are
		/// truncated.
		/// </summary>
		public VersionedBinaryWriterShortVersion(System.IO.Stream output, Version writeVersion) : base(output, writeVersion, false)
		{
			Write((short)writeVersion.Major);
		}
		public VersionedBinaryWriterShortVersion(System.IO.Stream output, System.Text.Encoding encoding, Version writeVersion) : base(output, encoding, writeVersion, false) 
		{
			Write((short)writeVersion.Major);
		}
	}

	/// <summary>
	/// A writer that writes a 4-int version number.
	/// </summary>
	public class VersionedBinaryWriterFourIntVersion : VersionedBinaryWriter
	{
		/// <summary>
		/// Four bare Int32 values with no marker. Unset components are written as -1.
		/// </summary>
		public VersionedBinaryWriterFourIntVersion(System.IO.Stream output, Version writeVersion) : base(output, writeVersion, false)
		{
			Write(writeVersion.Major);
			Write(writeVersion.Minor);
			Write(writeVersion.Build);
			Write(writeVersion.Revision);
		}
		public VersionedBinaryWriterFourIntVersion(System.IO.Stream output, System.Text.Encoding encoding, Version writeVersion) : base(output, encoding, writeVersion, false) 
		{
			Write(writeVersion.Major);
			Write(writeVersion.Minor);
			Write(writeVersion.Build);
			Write(writeVersion.Revision);
		}
	}
}
