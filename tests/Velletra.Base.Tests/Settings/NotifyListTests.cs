/*
 * Checks the event sequence and list contents of a notifying list through adds, inserts, removals,
 * replacement, moves, bulk removal and reshaping to match a sequence, along with its count
 * setting.
 */
using System.Collections.Generic;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Settings
{
    public class NotifyListTests
    {
        [Fact]
        public void AddInsertAndRemoveRaiseTheirEventsInOrder()
        {
            var l = new NotifyList<string>();
            var ev = new List<string>();
            l.ItemAddingEvent += (_, i) => ev.Add($"adding:{i}");
            l.ItemAddedEvent += (_, i, at) => ev.Add($"added:{i}@{at}");
            l.ItemRemovingEvent += (_, i, at) => ev.Add($"removing:{i}@{at}");
            l.ItemRemovedEvent += (_, i) => ev.Add($"removed:{i}");
            l.ItemChangingEvent += (_, n, o, at) => ev.Add($"changing:{o}->{n}@{at}");
            l.ItemChangedEvent += (_, at) => ev.Add($"changed:{at}");
            l.ItemIndexChangedEvent += (_, i, from, to) => ev.Add($"moved:{i}:{from}->{to}");
            l.Add("a");
            l.Add("b");
            l.Insert(0, "z");
            // The list is [z, a, b] at this point, so "a" is removed from index 1.
            l.Remove("a");
            Assert.Equal(new[] { "z", "b" }, l);
            Assert.Equal(2, l.CountSetting.Value);
            l[0] = "y";
            // The move reports the requested target 9, although the list has only two items, and
            // "y" ends up last.
            l.SetIndex("y", 9);
            // Index 7 is past the end. The test expects no event from it and no change to the
            // list.
            l.RemoveAt(7);
            Assert.Equal("adding:a added:a@0 adding:b added:b@1 adding:z added:z@0 removing:a@1 removed:a " +
                "changing:z->y@0 changed:0 moved:y:0->9", string.Join(" ", ev));
            Assert.Equal(new[] { "b", "y" }, l);
        }

        [Fact]
        public void RemoveAllAndUpdateToMatchReshapeTheList()
        {
            var l = new NotifyList<string>();
            l.AddRange(new[] { "a", "b", "c" });
            l.RemoveAll(s => s != "b");
            // After RemoveAll the list is [b]. The two matches reshape it to [c, b, d] and then to
            // [d, c].
            l.UpdateToMatch(new[] { "c", "b", "d" });
            l.UpdateToMatch(new[] { "d", "c" });
            Assert.Equal(new[] { "d", "c" }, l);
            Assert.Equal(2, l.CountSetting.Value);
            // Matching against null is expected to empty the list.
            l.UpdateToMatch(null);
            Assert.Empty(l);
        }

        [Fact]
        public void CountSettingCountsSeedsAndItemsAddedByMoves()
        {
            var l = new NotifyList<string>(new[] { "a", "b" });
            Assert.Equal(2, l.CountSetting.Value);
            // Moving an item that is not in the list adds it, so the count goes from 2 to 3.
            l.SetIndex("c", 0);
            Assert.Equal(3, l.CountSetting.Value);
        }
    }
}
