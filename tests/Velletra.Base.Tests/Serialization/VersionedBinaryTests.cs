/*
 * Tests versioned binary streams. A writer puts a version header before the data, and the reader
 * picks it up. A nested version pushed around an object decides which fields it writes and reads,
 * and the outer version returns afterwards. Other header formats round-trip, and data without a
 * full header reads as version 0.0 from its start.
 */
using System;
using System.IO;
using Velletra.Base.Net;
using Velletra.Base.Serialization;
using Xunit;

namespace Velletra.Base.Tests.Serialization
{
    public class VersionedBinaryTests
    {
        static readonly Version V02 = new Version(0, 2);

        /// <summary>Its second field exists from version 0.2 on.</summary>
        class Versioned : IBinaryStreamSerializable
        {
            public int A; public string B;
            /// <summary>
            /// Write and Read test the same version against V02, so both sides agree on whether B
            /// is in the stream.
            /// </summary>
            public void Write(IBinaryWriter w) { w.Write(A); if (w.VersionAtOrAbove(V02)) w.Write(B); }
            public void Read(IBinaryReader r) { A = r.ReadInt32(); if (r.VersionAtOrAbove(V02)) B = r.ReadString(); }
        }

        static Versioned RoundTrip(Version inner, out Version seenInside)
        {
            var ms = new MemoryStream();
            // Version calls are made through the compressing wrapper, and the file version in the
            // header is 1.3.
            var w = new CompressingBinaryWriter(new VersionedBinaryWriter(ms, new Version(1, 3)));
            // The using scopes the pushed version to the object. The trailing 9 is written under
            // 1.3 again, as the reads below confirm.
            using (w.PushVersion(inner))
                new Versioned { A = 5, B = "new" }.Write(w);
            w.Write(9);
            ms.Position = 0;

            var vr = new VersionedBinaryReader(ms);
            var r = new CompressingBinaryReader(vr);
            Assert.Equal(new Version(1, 3), vr.FileVersion.Peek());
            var got = new Versioned();
            // The reader's PushVersion takes the nested version from the stream at the same point
            // the writer pushed it. Disposing restores 1.3 so the 9 can be read.
            using (r.PushVersion())
            {
                seenInside = r.PeekVersion();
                got.Read(r);
            }
            Assert.Equal(new Version(1, 3), r.PeekVersion());
            Assert.Equal(9, r.ReadInt32());
            return got;
        }

        [Fact]
        public void NestedVersionDecidesFields()
        {
            var got = RoundTrip(V02, out var inside);
            Assert.Equal(V02, inside);
            Assert.Equal((5, "new"), (got.A, got.B));

            got = RoundTrip(new Version(0, 1), out inside);
            Assert.Equal(new Version(0, 1), inside);
            // Under 0.1 neither side touches B, so it stays null though the written object held
            // "new".
            Assert.Equal((5, (string)null), (got.A, got.B));
        }

        [Theory]
        [InlineData("2.0")]
        [InlineData("2.0.0")]
        [InlineData("2.0.0.0")]
        [InlineData("40000.0")]
        public void VersionReadsBackEqual(string text)
        {
            var v = new Version(text);
            var ms = new MemoryStream();
            new VersionedBinaryWriter(ms, v).Write(1);
            ms.Position = 0;
            var r = new VersionedBinaryReader(ms);
            // The message shows the version actually read if the comparison fails.
            Assert.True(r.VersionEquals(v), r.PeekVersion().ToString());
            Assert.Equal(1, r.ReadInt32());
        }

        [Fact]
        public void ShortAndFourIntHeaders()
        {
            var ms = new MemoryStream();
            // Three headers of different formats sit one after another in one stream. Each reader
            // starts at the current position and reads its header and then its int.
            new VersionedBinaryWriterShortVersion(ms, new Version(5, 0)).Write(1);
            new VersionedBinaryWriterFourIntVersion(ms, new Version(1, 2)).Write(2);
            new VersionedBinaryWriterFourIntVersion(ms, new Version(1, 2, 3, 4)).Write(3);
            ms.Position = 0;
            var r = new VersionedBinaryReaderShortVersion(ms);
            Assert.Equal(new Version(5, 0), r.PeekVersion());
            Assert.Equal(1, r.ReadInt32());
            var r2 = new VersionedBinaryReaderFourIntVersion(ms);
            Assert.Equal(new Version(1, 2), r2.PeekVersion());
            Assert.Equal(2, r2.ReadInt32());
            var r3 = new VersionedBinaryReaderFourIntVersion(ms);
            Assert.Equal(new Version(1, 2, 3, 4), r3.PeekVersion());
            Assert.Equal(3, r3.ReadInt32());
        }

        [Fact]
        public void UnversionedAndTruncatedDataReadAsZeroVersion()
        {
            // No header, and a header marker cut short: both rewind and give 0.0.
            var plain = new MemoryStream(new byte[] { 1, 0, 0, 0, 2, 0, 0, 0, 3 });
            var vr = new VersionedBinaryReader(plain);
            Assert.Equal(new Version(0, 0), vr.PeekVersion());
            Assert.Equal(1, vr.ReadInt32());
            Assert.True(vr.VersionBelow(V02));
            // VersionBetween holds for 0.0 with a lower bound of 0.0, so the lower bound counts as
            // inside.
            Assert.True(vr.VersionBetween(new Version(0, 0), V02));
            Assert.False(vr.VersionAtOrAbove(V02));

            var cut = new MemoryStream();
            // Only the marker and one byte are written, so the header is cut short.
            new RawBinaryWriter(cut).Write(VersionedBinaryCommon.VersionedFileMagicNumberIntEncoded);
            cut.WriteByte(7);
            cut.Position = 0;
            vr = new VersionedBinaryReader(cut);
            Assert.Equal(new Version(0, 0), vr.PeekVersion());
            Assert.Equal(0, cut.Position);

            // With no versioned reader or writer in the stack: no version, nothing pushed.
            var raw = new RawBinaryReader(new MemoryStream());
            Assert.Equal(new Version(0, 0), raw.PeekVersion());
            // With no versioned layer PeekVersion still gives 0.0, yet VersionAtOrAbove(0.0) is
            // false and PushVersion returns null.
            Assert.False(raw.VersionAtOrAbove(new Version(0, 0)));
            Assert.Null(raw.PushVersion());
            var rw = new RawBinaryWriter(new MemoryStream());
            Assert.Null(rw.PushVersion(V02));
            Assert.False(rw.VersionAtOrAbove(new Version(0, 0)));
        }
    }
}
