/*
 * Exercises settings that reduce a notifying list to a single value, including count, "has any",
 * first match, contains and last item. It also covers per-item add and remove callbacks, a
 * reductor over a list held inside a setting, previous-neighbour tracking and whole-list
 * translation.
 */
using System.Collections.Generic;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Settings
{
    public class ListSettingTests
    {
        [Fact]
        public void CountAndHasAnyFollowAdds()
        {
            var l = new NotifyList<string>();
            var counts = new List<int>();
            var hasQ = new List<bool>();
            // Count is logged at bind (0) and after each add. The has-q flag stays false when "p"
            // is added, so it logs only false and then true.
            using (l.Reductor(x => x.Count).Bind(v => counts.Add(v)))
            using (l.ListHasAny(x => x == "q").Bind(v => hasQ.Add(v)))
            {
                l.Add("p");
                l.Add("q");
            }
            Assert.Equal(new[] { 0, 1, 2 }, counts);
            Assert.Equal(new[] { false, true }, hasQ);
        }

        [Fact]
        public void FlagsTailAndDynamicReductorFollowTheList()
        {
            var l = new NotifyList<string>(new[] { "a" });
            var log = new List<string>();
            using (l.GetFirstSetting(x => x.StartsWith("b")).Hook(v => log.Add($"first:{v}")))
            using (l.BindListContains("a", v => log.Add($"has-a:{v}")))
            using (l.BindEndOfList(v => log.Add($"end:{v}")))
            using (l.BindAll(v => log.Add($"all:{v}"), v => log.Add($"gone:{v}")))
            {
                l.Add("b1");
                l.Add("b2");
                l.Remove("a");
            }
            // The binds log their current state first (has-a, end and all for "a"); the Hook for
            // the first match does not. "b2" leaves the first match at b1. Removing "a" changes
            // only has-a and gone, because the end stays b2.
            Assert.Equal("has-a:True end:a all:a first:b1 end:b1 all:b1 end:b2 all:b2 has-a:False gone:a", string.Join(" ", log));

            var holder = new Setting<IReadonlyNotifyList<string>>(l);
            var other = new NotifyList<string>(new[] { "x" });
            var sizes = new List<int>();
            // l now holds b1 and b2, so 2 is logged at once. Switching to other logs 1, the add to
            // l is ignored, and the add to other logs 2.
            using (holder.Reductor(x => x.Count).Bind(v => sizes.Add(v)))
            {
                holder.Value = other;
                l.Add("ignored");
                other.Add("y");
            }
            Assert.Equal(new[] { 2, 1, 2 }, sizes);
        }

        [Fact]
        public void PrevValueAndWholeListSettingsFollowTheList()
        {
            var l = new NotifyList<string>(new[] { "a", "b" });
            var prev = new NotifyListPrevValueSetting<string>("b", l);
            // The previous neighbour of "b" in [a, b] is "a". Inserting z at 1 gives [a, z, b], so
            // it becomes "z". Removing "b" leaves null.
            Assert.Equal("a", prev.PrevValueSetting.Value);
            l.Insert(1, "z");
            Assert.Equal("z", prev.PrevValueSetting.Value);
            l.Remove("b");
            Assert.Null(prev.PrevValueSetting.Value);
            var joined = new NotifyListTranslatingSetting<string, string>();
            joined.Initialize(l, items => string.Join("", items));
            // After "b" was removed the list is [a, z], so moving "a" to index 1 gives [z, a] and
            // the joined text "za".
            l.SetIndex("a", 1);
            Assert.Equal("za", joined.Value);
        }
    }
}
