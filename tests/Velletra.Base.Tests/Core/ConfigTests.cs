/*
 * Checks that Config reads sections and keys from an INI-style file, reports changes, and writes
 * them back on Save so a new Config reads them.
 */
using System.IO;
using Velletra.Base.Core;
using Xunit;

namespace Velletra.Base.Tests.Core
{
    public class ConfigTests
    {
        [Fact]
        public void ReadsAFileAndSavesChangesBackToIt()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "[net]\nport = 8080\nhost = _\n");
                var cfg = new Config(path);
                Assert.Equal("8080", cfg.Get("net", "port", "1").Value);
                // A stored "_" reads back as an empty value, and Save below writes it out again as
                // "_".
                Assert.Equal("", cfg.Get("net", "host", "x").Value);
                cfg.Get("net", "port", "1").Value = "9090";
                // A key in a new section is created and then changed; the reload below finds its
                // value.
                cfg.Get("a", "b", "1").Value = "2";
                cfg.Save();
                var text = File.ReadAllText(path);
                Assert.Contains("port = 9090", text);
                Assert.Contains("host = _", text);
                var again = new Config(path);
                Assert.Equal("9090", again.Get("net", "port", "1").Value);
                Assert.Equal("2", again.Get("a", "b", "1").Value);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void NewKeysReportChangesAndSaveWritesOnlyAfterOne()
        {
            // Unlike GetTempFileName, this path is not created, so the test can see whether Save
            // writes a file.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                var cfg = new Config(path);
                string changed = null;
                cfg.ConfigChangeEvent += (set, key) => changed = set + "." + key;
                var s = cfg.Get("a", "b", "1");
                cfg.Save();
                // Get alone adds the key but counts as no change, so Save writes nothing.
                Assert.False(File.Exists(path));
                s.Value = "2";
                Assert.Equal("a.b", changed);
                cfg.Set("c", "d", 5);
                // Set already made the key, so the default "0" is ignored; assigning "6" raises
                // the event with "c.d".
                cfg.Get("c", "d", "0").Value = "6";
                Assert.Equal("c.d", changed);
                cfg.Save();
                var again = new Config(path);
                Assert.Equal("2", again.Get("a", "b", "1").Value);
                Assert.Equal("6", again.Get("c", "d", "0").Value);
            }
            finally { File.Delete(path); }
        }
    }
}
