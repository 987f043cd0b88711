/*
 * Exercises notifying dictionaries and the views built on them: events, translating, grouping by a
 * derived key, overriding entries, dynamic filtering, combining, wrapping, source replacement,
 * mapping to many entries or to a sorted list, and aligning a dictionary with a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Settings
{
    public class NotifyDictionaryTests
    {
        /// <summary>
        /// Sorts the rendered entries so that comparisons do not depend on the dictionary's
        /// enumeration order.
        /// </summary>
        private static string Show<K, V>(IEnumerable<KeyValuePair<K, V>> d) =>
            string.Join(" ", d.Select(kv => $"{kv.Key}:{kv.Value}").OrderBy(s => s));

        [Fact]
        public void EventsTranslatorGrouperAndModifierFollowTheDictionary()
        {
            var d = new NotifyDictionary<string, int>();
            var ev = new List<string>();
            d.ItemAddedEvent += (k, v) => ev.Add($"add {k}={v}");
            d.ItemChangedEvent += (k, v, o) => ev.Add($"change {k}={v} old {o}");
            d.ItemRemovedEvent += (k, v) => ev.Add($"remove {k}={v}");
            var translated = new NotifyDictionaryTranslator<string, int, string>(d, (k, v) => k + v);
            var grouped = new NotifyDictionaryGrouper<string, int, bool>(d, (k, v) => v % 2 == 0);
            d["a"] = 1;
            d["a"] = 2;
            d.Add("b", 3);
            d.Remove("a");
            // Writing an existing key raises a change with the old value. The removal reports the
            // value at removal time, 2.
            Assert.Equal(new[] { "add a=1", "change a=2 old 1", "add b=3", "remove a=2" }, ev);
            Assert.Equal("b:b3", Show(translated.Result));
            // Once a=2 is removed, no even value is left, so only the false group remains.
            Assert.Equal(new[] { false }, grouped.Result.Keys);
            var odd = grouped.Result[false];
            d["b"] = 5;
            // The group dictionary fetched earlier is expected to follow the later change of b to
            // 5.
            Assert.Equal("b:5", Show(odd));

            var modifier = new ReadonlyNotifyDictionaryModifier<string, int>(new NotifyDictionary<string, int> { { "a", 1 }, { "b", 2 } });
            modifier.RemoveElement("a");
            modifier.AddElement("b", 20);
            modifier.AddElement("c", 3);
            // "a" is removed from the view, b is overridden with 20 and c is added, over the
            // source {a:1, b:2}.
            Assert.Equal("b:20 c:3", Show(modifier.Result));
        }

        [Fact]
        public void SourceFilterersCombinerAndWrapperFollowTheirSources()
        {
            var d = new NotifyDictionary<string, int> { { "a", 1 }, { "b", 2 } };
            var source = new NotifyDictionarySource<string, int>(d);
            var limit = new Setting<int>(2);
            // Each entry is filtered by v <= limit, and the third argument hooks limit so entries
            // are re-tested when it changes. b=3 drops out at limit 2 and returns at limit 3.
            var small = new NotifyDictionaryFiltererDynamic<string, int>(d, (k, v) => v <= limit.Value, (k, v, c) => new[] { limit.Hook(c) });
            var wrapped = new WrappedNotifyDictionary<string, int>(d);
            var combined = new NotifyDictionaryCombiner<string, int>(d, new NotifyDictionary<string, int> { { "b", 9 } });
            d["b"] = 3;
            limit.Value = 3;
            Assert.Equal("a:1 b:3", Show(small.Result));
            d.Remove("b");
            Assert.Equal("a:1", Show(wrapped.Vals));
            // After b is removed from d, the combined view shows b:9 from the second dictionary.
            Assert.Equal("a:1 b:9", Show(combined.Result));
            source.ReplaceSource(new NotifyDictionary<string, int> { { "z", 0 } });
            Assert.Equal("z:0", Show(source.Result));
        }

        [Fact]
        public void MappersAndAlignmentFollowTheirSources()
        {
            var d = new NotifyDictionary<string, int> { { "a1", 1 }, { "b1", 2 } };
            var many = new NotifyDictionaryMapperManyDynamic<string, string, int, string>(d,
                (k, v) => Enumerable.Range(0, v).Select(i => new KeyValuePair<string, string>($"{k[0]}{i}", k)), (k, v, c) => null);
            var list = new NotifyDictionaryListMapper<string, int, string>(d, (k, v) => $"{v}{k}", string.CompareOrdinal);
            Assert.Equal("a0:a1 b0:b1 b1:b1", Show(many.Result));
            d.Remove("a1");
            d["b1"] = 1;
            d["c2"] = 0;
            // Removing a1 drops a0, b1=1 keeps only b0, and c2=0 yields no pairs.
            Assert.Equal("b0:b1", Show(many.Result));
            // The entries render as "1b1" and "0c2" and are sorted ordinally.
            Assert.Equal(new[] { "0c2", "1b1" }, list.Result);

            var pairs = new NotifyDictionary<string, int> { { "p", 1 } };
            // p is absent from the list, so it is removed. q appears twice, and the later value 3
            // is what remains.
            SettingCollectionHelpers.AlignNotifyDictionaryWithList(pairs, new List<Tuple<string, int>> { Tuple.Create("q", 2), Tuple.Create("q", 3) });
            Assert.Equal("q:3", Show(pairs));
            var keys = new NotifyDictionary<string, string> { { "x", "x" } };
            // A plain string list maps each key to itself, so x is replaced by z:z.
            SettingCollectionHelpers.AlignNotifyDictionaryWithList(keys, new List<string> { "z" });
            Assert.Equal("z:z", Show(keys));
        }
    }
}
