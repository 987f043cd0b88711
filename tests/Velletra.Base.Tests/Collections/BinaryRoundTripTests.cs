/*
 * Writes a counted set and a pair through RawBinaryWriter into a memory stream, reads them back
 * with RawBinaryReader into fresh objects, and checks what came back.
 */
using System.IO;
using Velletra.Base.Collections;
using Velletra.Base.Net;
using Xunit;

namespace Velletra.Base.Tests.Collections
{
    public class BinaryRoundTripTests
    {
        public class Word : IBinaryStreamSerializable
        {
            public string Text = "";
            public void Write(IBinaryWriter writer) => writer.Write(Text);
            public void Read(IBinaryReader reader) => Text = reader.ReadString();
            /// <summary>
            /// Equality and hash go by Text, so two separate Words holding "x" count as one item,
            /// and Words that were read back can equal the originals.
            /// </summary>
            public override bool Equals(object obj) => obj is Word w && w.Text == Text;
            public override int GetHashCode() => Text.GetHashCode();
        }

        private static void RoundTrip(IBinaryStreamSerializable from, IBinaryStreamSerializable to)
        {
            var stream = new MemoryStream();
            from.Write(new RawBinaryWriter(stream));
            // Without this rewind the reader would start at the end of what was just written.
            stream.Position = 0;
            to.Read(new RawBinaryReader(stream));
        }

        [Fact]
        public void PairsAndCountedSetsComeBackWhole()
        {
            var x = new Word { Text = "x" };
            var set = new CountedSetBinarySerializable<Word>();
            set.Insert(x);
            set.Insert(new Word { Text = "x" });
            var back = new CountedSetBinarySerializable<Word>();
            RoundTrip(set, back);
            // Two inserts of "x" list as one entry, yet it takes two removes to drop it, so the
            // count of 2 survives the round trip.
            Assert.Equal(new[] { x }, back);
            back.Remove(x);
            Assert.True(back.Contains(x));
            back.Remove(x);
            Assert.False(back.Contains(x));
            var pair = new PairBinarySerializable<Word, Word> { A = x, B = new Word { Text = "b" } };
            var pairBack = new PairBinarySerializable<Word, Word>();
            RoundTrip(pair, pairBack);
            Assert.Equal(pair, pairBack);
        }
    }
}
