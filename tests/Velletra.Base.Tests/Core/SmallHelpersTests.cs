/*
 * Exercises small core helpers: the Result value-or-error type, formatting of sizes, time offsets,
 * lengths and names, file-system helpers run in a throwaway temp folder, and disposal helpers that
 * must run each action only once. Each test is self-contained and restores or deletes whatever it
 * changes.
 */
using System;
using System.Globalization;
using System.IO;
using Velletra.Base.Core;
using Xunit;

namespace Velletra.Base.Tests.Core
{
    public class SmallHelpersTests
    {
        [Fact]
        public void ResultHoldsEitherAValueOrAnError()
        {
            Result<int, string> bad = "bad";
            Result<int, string> ok = 3;
            Assert.False(bad.IsOk);
            Assert.Equal("bad", bad.Match(v => "ok", e => e));
            Assert.True(ok.IsOk);
            Assert.Equal(3, ok.Match(v => v, e => -1));
            // A default Result holds neither a value nor an error and still reports not ok.
            Assert.False(default(Result<int, string>).IsOk);
        }

        [Fact]
        public void PrettyStringsFormatSizesTimesAndNames()
        {
            var culture = CultureInfo.CurrentCulture;
            // Invariant culture makes the decimal separator a dot; the finally block restores the
            // caller's culture even if an assertion fails.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Sizes use steps of 1000: 1500 is 1.5 KB, 2500000 is 2.5 MB and 1.5e9 is 1.5 GB,
                // with the sign kept.
                Assert.Equal("1.5 KB", 1500.ToPrettySize());
                Assert.Equal("-2.5 MB", (-2500000L).ToPrettySize());
                Assert.Equal("0 KB", 0L.ToPrettySize());
                Assert.Equal("1.5 GB", 1.5e9f.ToPrettySize());
                Assert.Equal("5 minutes ago", TimeSpan.FromMinutes(-5).ToPrettyTimeOffset(out _));
                // In each timed case the input plus the out value lands on a round point: 12 s + 8
                // s = 20 s, 7 s + 3 s = 10 s, and 730.5 days + 43200 s = 731 days.
                Assert.Equal("15 seconds", TimeSpan.FromSeconds(12).ToPrettyTimeOffset(out double next));
                Assert.Equal(8, next, 6);
                Assert.Equal("now", TimeSpan.FromSeconds(3).ToPrettyTimeOffset(out _));
                Assert.Equal("now", TimeSpan.FromSeconds(7).ToPrettyTimeOffset(out next));
                Assert.Equal(3, next, 6);
                Assert.Equal("1 year", TimeSpan.FromDays(730.5).ToPrettyTimeOffset(out next));
                Assert.Equal(43200, next, 6);
                Assert.Equal("2 years", TimeSpan.FromDays(1000).ToPrettyTimeOffset(out _));
                Assert.Equal("1.500 km", 1500f.ToPrettyLength(false));
                Assert.Equal("Hello World", "HelloWorld".WithSpacesBeforeCapitals());
                // A run of capitals stays together as one word, splitting only before the capital
                // that starts the next word.
                Assert.Equal("My HTTP Server", "MyHTTPServer".WithSpacesBeforeCapitals());
                Assert.Equal("My File", "myFile.txt".ToPrettyFileName());
                Assert.Equal("Yesterday", PrettyString.ToPrettyDay(new DateTime(2024, 3, 9), new DateTime(2024, 3, 10, 12, 0, 0)));
            }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void FileHelpersFindFreeNamesAndCopyAndClearFolders()
        {
            // A random folder name keeps parallel or repeated runs apart; the finally block
            // removes it with everything inside.
            var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                FileHelpers.EnsureDirectoryExists(Path.Combine(dir, "src", "sub"));
                // Numbering starts at 1 and skips any name already on disk, as the next two
                // asserts show once log_1_run.txt exists.
                Assert.Equal(Path.Combine(dir, "log_1_run.txt"), FileHelpers.FindNextIncrementalFile(dir, "log", "run", ".txt"));
                File.WriteAllText(Path.Combine(dir, "log_1_run.txt"), "");
                Assert.Equal(Path.Combine(dir, "log_2_run.txt"), FileHelpers.FindNextIncrementalFile(dir, "log", "run", ".txt"));
                Assert.Equal(Path.Combine(dir, "log_2"), FileHelpers.FindNextIncrementalFileRoot(dir, "log", "run", ".txt"));
                // An empty prefix and a null suffix leave just the number and extension.
                Assert.Equal(Path.Combine(dir, "1.txt"), FileHelpers.FindNextIncrementalFile(dir, "", null, ".txt"));

                File.WriteAllText(Path.Combine(dir, "src", "sub", "a.png"), "x");
                FileHelpers.CopyAllDirectoryContents(Path.Combine(dir, "src"), Path.Combine(dir, "dst"));
                Assert.True(File.Exists(Path.Combine(dir, "dst", "sub", "a.png")));
                Assert.Equal(Path.Combine(dir, "dst", "sub", "a.png"),
                    FileHelpers.SearchForFileGivenAnchorAndTargetPaths(Path.Combine(dir, "dst", "m.obj"), "/elsewhere/sub/a.png"));
                Assert.Null(FileHelpers.SearchForFileGivenAnchorAndTargetPaths("m.obj", Path.GetRandomFileName()));
                // Only the contents go; the folder itself must remain for Directory.Delete in the
                // finally block.
                FileHelpers.ClearDirectory(dir);
                Assert.Empty(Directory.GetFileSystemEntries(dir));
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void DisposalHelpersRunEachActionOnce()
        {
            int a = 0, b = 0, c = 0;
            var single = new DelegatedDisposalHelper(() => a++);
            var multi = new MultiDisposalHelper(new DelegatedDisposalHelper(() => b++))
                .Also(new MultiDisposalHelper(new DelegatedDisposalHelper(() => c++)));
            var chained = single.AlsoDispose(multi);
            chained.Dispose();
            // The second Dispose on the chain and the direct Dispose on the nested helper must not
            // run any action again, so every counter stays at 1.
            chained.Dispose();
            multi.Dispose();
            Assert.Equal((1, 1, 1), (a, b, c));
            // Every element, including the last, is followed by ", ".
            Assert.Equal("1, 2, ", new[] { 1, 2 }.ToElementsString());
            Assert.Equal("Tuple`2:\t", Tuple.Create(1, 2).ToFieldsString());
        }
    }
}
