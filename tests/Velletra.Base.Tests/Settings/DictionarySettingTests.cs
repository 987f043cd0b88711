/*
 * Exercises settings that read one key of a notifying dictionary: a fixed key, a writable key, a
 * key chosen by another setting, and a best-scoring entry picked by a selector. It also counts
 * callbacks from a completed-change binding.
 */
using System.Collections.Generic;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Settings
{
    public class DictionarySettingTests
    {
        [Fact]
        public void KeyValueFollowsAddAndRemoveAndWritesReadBack()
        {
            var d = new NotifyDictionary<string, int>();
            var value = new NotifyDictionaryValueSetting<string, int>(d, "k", -1);
            var log = new List<int>();
            // "k" is absent at first, so Bind logs the default -1. A write to another key is not
            // logged, the add logs 5, and the removal falls back to -1.
            using (value.Bind(v => log.Add(v)))
            {
                d["other"] = 1;
                d["k"] = 5;
                d.Remove("k");
            }
            Assert.Equal(new[] { -1, 5, -1 }, log);
            var writable = new NotifyDictionaryValueSettingWritable<string, int>(d, "k", 0);
            // The write stores 9 in the dictionary under "k". A later direct dictionary write (10)
            // reads back through the setting.
            writable.Value = 9;
            Assert.Equal(9, d["k"]);
            Assert.Equal(9, writable.Value);
            d["k"] = 10;
            Assert.Equal(10, writable.Value);
        }

        [Fact]
        public void DynamicKeySelectorAndCompletedChangesFollowTheDictionary()
        {
            var d = new NotifyDictionary<string, int> { { "a", 1 }, { "b", 2 } };
            var key = new Setting<string>("a");
            var log = new List<string>();
            using (new NotifyDictionaryValueSettingDynamic<string, int>(d, key, 0).Hook(v => log.Add($"key {v}")))
            {
                // Moving the key to "b" logs 2. After that, writes to "a" are ignored and writes
                // to "b" are followed.
                key.Value = "b";
                d["a"] = 5;
                d["b"] = 3;
            }
            var target = new Setting<int>(3);
            var nearest = new NotifyDictionarySelectorSettingDynamic<int, string, int>(d, target,
                (t, k, v) => 10f - System.Math.Abs(t - v), -1);
            Assert.Equal(3, nearest.Value);
            using (nearest.Hook(v => log.Add($"nearest {v}")))
            {
                // Target 6 picks 5 (9 against 7). Adding c=6 picks 6 (score 10), and removing it
                // returns to 5. Target 30 gives scores of -15 and -17, for which the default -1 is
                // expected.
                target.Value = 6;
                d["c"] = 6;
                d.Remove("c");
                target.Value = 30;
            }
            int calls = 0;
            using (SettingCollectionHelpers.BindAllCompletedChanges(d, () => calls++))
            {
                d["x"] = 1;
                d.Remove("x");
            }
            d["y"] = 1;
            // Three calls are expected in all, counted from the binding through to the write to y
            // made after the scope ends.
            Assert.Equal(3, calls);
            Assert.Equal("key 2|key 3|nearest 5|nearest 6|nearest 5|nearest -1", string.Join("|", log));
        }
    }
}
