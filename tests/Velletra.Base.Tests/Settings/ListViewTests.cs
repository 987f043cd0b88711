/*
 * Exercises live views over notifying lists: filtering, sorting, mapping, translating, index
 * ranges with padding and scheduled updates, concatenation, a show/hide gate and a dictionary
 * keyed by list items. Each view is built first and the source is changed afterwards, so the
 * asserts check that later source changes reach the view.
 */
using System.Linq;
using Velletra.Base.Math;
using Velletra.Base.Scheduler;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Settings
{
    public class ListViewTests
    {
        /// <summary>
        /// Ordinal string comparison, used both to sort views and as the optional order in the
        /// wrapper test.
        /// </summary>
        private static readonly OrderFunc<string> ByName = new OrderFunc<string>(string.CompareOrdinal);

        [Fact]
        public void FilterSortMapAndRangeFollowTheSource()
        {
            var src = new NotifyList<string>(new[] { "ccc", "a", "bb" });
            var filtered = new NotifyListFilterer<string>(src);
            filtered.AddFilter(s => s.Length > 1);
            var sorted = new NotifyListSorter<string>(src, ByName);
            var mapped = new NotifyListMapper<string, string>(src);
            mapped.BeginMapping(s => s.ToUpperInvariant());
            var translated = new NotifyListTranslator<string, string>(src, s => s + "!");
            // Each view is expected to pick up the added "dd". The filter and both mappers keep
            // source order; the sorter orders ordinally.
            src.Add("dd");
            Assert.Equal(new[] { "ccc", "bb", "dd" }, filtered.Result);
            Assert.Equal(new[] { "a", "bb", "ccc", "dd" }, sorted.Result);
            Assert.Equal(new[] { "CCC", "A", "BB", "DD" }, mapped.Result);
            Assert.Equal(new[] { "ccc!", "a!", "bb!", "dd!" }, translated.Result);
            var boxed = new NotifyListTranslator<string, string[]>(src, s => new[] { s });
            src.Add("a");
            // Two removals of "a" clear both the original "a" and the one just added, so three
            // items remain in source order.
            src.Remove("a");
            src.Remove("a");
            Assert.Equal(new[] { "ccc", "bb", "dd" }, boxed.Result.Select(x => x[0]));
            var range = new NotifyListRangeGrabberDelayed<string>(new NotifyList<string>(new[] { "a", "b", "c", "d" }),
                new Setting<Int2>(new Int2(1, 3)), null);
            Assert.Equal(new[] { "b", "c" }, range.Result);
        }

        [Fact]
        public void SorterWithoutOrderKeepsSourceOrder()
        {
            var src = new NotifyList<string>(new[] { "b", "a" });
            var order = new Setting<string>("none");
            // A null OrderFunc means source order is kept. Tracing the edits: [b, a] becomes [b,
            // a, c], then [z, b, a, c], then [z, y, a, c].
            var wrapper = new NotifyListSorterWrapper<string, string>(src, order, o => o == "name" ? ByName : null);
            src.Add("c");
            src.Insert(0, "z");
            src[1] = "y";
            Assert.Equal(new[] { "z", "y", "a", "c" }, wrapper.Result);
            src.SetIndex("z", 3);
            Assert.Equal(new[] { "y", "a", "c", "z" }, wrapper.Result);
            // Once a name order is chosen, moving "a" in the source leaves the sorted result
            // unchanged.
            order.Value = "name";
            Assert.Equal(new[] { "a", "c", "y", "z" }, wrapper.Result);
            src.SetIndex("a", 3);
            Assert.Equal(new[] { "a", "c", "y", "z" }, wrapper.Result);
        }

        [Fact]
        public void WrappedListInsertsAtTheSourceIndex()
        {
            var src = new NotifyList<string>(new[] { "a" });
            var wrapped = new WrappedNotifyList<string>(src);
            src.Insert(0, "z");
            src[0] = "y";
            // Inserting at index 0 and then replacing it gives [y, a], matching the source
            // position.
            Assert.Equal(new[] { "y", "a" }, wrapped.Vals);
        }

        [Fact]
        public void CombinerGateDelayedRangeAndDictionaryHookerFollowTheirSources()
        {
            var first = new NotifyList<string>(new[] { "a" });
            var second = new NotifyList<string>(new[] { "c" });
            var combined = new NotifyListCombiner<string>(first, second);
            var show = new Setting<bool>(false);
            var gated = new NotifyListHasValuesFilter<string>(second, show);
            second.Insert(0, "x");
            // second becomes [x, c], so the combined list is first's items followed by second's.
            Assert.Equal(new[] { "a", "x", "c" }, combined.Result);
            Assert.Empty(gated.Result);
            show.Value = true;
            Assert.Equal(new[] { "x", "c" }, gated.Result);

            var scheduler = new ManualOnlyScheduler();
            var window = new Setting<Int2>(new Int2(0, 3));
            // The window (0, 3) covers more than the two items, so the third slot is filled by the
            // pad factory.
            var range = new NotifyListRangeGrabberDelayed<string>(second, window, scheduler, () => "pad");
            Assert.Equal(new[] { "x", "c", "pad" }, range.Result);
            window.Value = new Int2(1, 2);
            // The new window is not applied until the scheduler is advanced. After UpdateToTime it
            // yields just "c".
            Assert.Equal(3, range.Result.Count);
            scheduler.UpdateToTime(0.2);
            Assert.Equal(new[] { "c" }, range.Result);

            var listSrc = new Setting<IReadonlyNotifyList<string>>(first);
            var hooker = new NotifyDictionaryHooker<string>(listSrc);
            listSrc.Value = second;
            second.Add("y");
            // After the source list is swapped, the keys are those of second only, including the
            // later "y". The "a" from first is gone.
            Assert.Equal(new[] { "c", "x", "y" }, hooker.Result.Keys.OrderBy(k => k));
        }
    }
}
