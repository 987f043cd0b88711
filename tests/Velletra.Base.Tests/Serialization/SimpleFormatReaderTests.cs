/*
 * Tests SimpleFormatReader, a tokenizer over text. Words split on whitespace, '#' starts a comment
 * to end of line, and double quotes group words into one token. Numbers and vectors are parsed
 * from successive words. Empty or missing input gives EOF, null words and 0 for ints.
 */
using System.Globalization;
using System.IO;
using Velletra.Base.Math;
using Velletra.Base.Serialization;
using Xunit;

namespace Velletra.Base.Tests.Serialization
{
    public class SimpleFormatReaderTests
    {
        static SimpleFormatReader Open(string text)
        {
            var r = new SimpleFormatReader { CommentChar = '#', Groupers = new[] { '"' } };
            r.OpenString(text);
            return r;
        }

        [Fact]
        public void ReadsWordsGroupsAndSkipsComments()
        {
            var old = CultureInfo.CurrentCulture;
            // Sets the culture to invariant for the number parses and restores it in finally so
            // other tests keep the machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var r = Open("v 1 2.5 \"a b\" # comment\nnext 7");
                Assert.Equal("v", r.ReadWord());
                Assert.Equal(1, r.ReadInt());
                Assert.Equal(2.5f, r.ReadFloat());
                Assert.Equal("a b", r.ReadWord());
                // The comment after the group is skipped, yet EOF is still false because "next 7"
                // remains.
                Assert.False(r.IsEOF);
                Assert.Equal("next", r.ReadWord());
                Assert.Equal(7, r.ReadInt());
                Assert.True(r.IsEOF);
                Assert.Null(r.ReadWord());

                r = Open("1 2 3\n1.5 2 3 4 5 6 7 8 9 10 11 12 13 0.5 0.25 0.125 0.5");
                Assert.Equal(new Float3(1, 2, 3), r.ReadFloat3());
                // The three values used up the first line, so IsEndOfLine is true right after
                // them.
                Assert.True(r.IsEndOfLine);
                Assert.Equal(new Float4(1.5f, 2, 3, 4), r.ReadFloat4());
                Assert.Equal(new Int3(5, 6, 7), r.ReadInt3());
                var i4 = r.ReadInt4();
                Assert.Equal((8, 9, 10, 11), (i4.X, i4.Y, i4.Z, i4.W));
                // ReadColor3 takes 12, 13, 0.5 and sets alpha to 1. ReadColor4 then finds only
                // 0.25, 0.125, 0.5, so its missing fourth value reads as 0.
                Assert.Equal(new Color4F(12, 13, 0.5f, 1), r.ReadColor3());
                Assert.Equal(new Color4F(0.25f, 0.125f, 0.5f, 0), r.ReadColor4());
            }
            finally { CultureInfo.CurrentCulture = old; }
        }

        [Fact]
        public void LinesBadNumbersAndMissingInput()
        {
            var r = Open("x y z\n\"open group");
            Assert.Equal("x y z", r.ReadToEndOfLine());
            Assert.Equal("open group", r.ReadWord()); // an unterminated group ends the data
            Assert.True(r.IsEOF);

            r = Open("abc");
            // A non-numeric word reads as 0, and a read past the end does too.
            Assert.Equal(0, r.ReadInt());
            Assert.Equal(0, r.ReadInt()); // at end of data

            r = new SimpleFormatReader { Groupers = new char[0] };
            // A file that does not exist opens as empty data rather than throwing.
            r.OpenFile(Path.Combine(Path.GetTempPath(), "no-such-file-velletra.txt"));
            Assert.True(r.IsEOF);
            Assert.Null(r.ReadWord());
        }
    }
}
