/*
 * Exercises settings that restrict, adapt or reach through other settings: an options-only
 * setting, an enum-to-name adapter, a two-way translation, and sub-settings that follow a field of
 * whichever holder an outer setting currently contains.
 */
using System.Collections.Generic;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Settings
{
    public class EditableSettingTests
    {
        public enum Color { Red, Blue }

        public class Holder { public ISetting<int> Inner = new Setting<int>(0); }

        [Fact]
        public void OptionsSettingAcceptsOnlyItsOptions()
        {
            var s = new OptionsSetting<int>(new[] { 1, 2, 3 });
            // 5 is not among the options, and afterwards the value reads 1, the first option.
            s.Value = 5;
            Assert.Equal(1, s.Value);
            s.Value = 3;
            Assert.Equal(3, s.Value);
        }

        [Fact]
        public void EnumAdapterReportsNewAndOldNames()
        {
            var color = new Setting<Color>(Color.Red);
            var text = new EnumStringAdapterSetting<Color>(color);
            var log = new List<string>();
            text.ChangedEvent += (n, o) => log.Add($"{n}<-{o}");
            // Lower-case "blue" is expected to select Color.Blue. "green" matches no member, so it
            // changes nothing and raises no event.
            text.Value = "blue";
            text.Value = "green";
            Assert.Equal(Color.Blue, color.Value);
            Assert.Equal(new[] { "Blue<-Red" }, log);
        }

        [Fact]
        public void TranslationAndSubSettingsReadAndWriteThrough()
        {
            var s = new Setting<int>(2);
            // The written 50 goes through the reverse function, 50/10, so the source becomes 5.
            s.Translating(x => x * 10, y => y / 10).Value = 50;
            Assert.Equal(5, s.Value);

            var h1 = new Holder();
            var h2 = new Holder();
            h2.Inner.Value = 7;
            var outer = new Setting<Holder>(h1);
            var sub = outer.SubSetting(h => h?.Inner, -1);
            var ro = outer.SubSettingReadonly(h => h?.Inner, -1);
            var cached = new CachedSubSettingReadonly<Holder, int>(outer, h => h?.Inner);
            var log = new List<string>();
            using (sub.Hook(v => log.Add($"s{v}")))
            using (ro.Hook(v => log.Add($"r{v}")))
            using (cached.Hook(v => log.Add($"c{v}")))
            {
                // All three sub-settings log 5 from h1, then 7 when the outer setting switches to
                // h2. Writing 9 through sub lands in h2.Inner, so the readonly views log 9 as
                // well.
                h1.Inner.Value = 5;
                outer.Value = h2;
                sub.Value = 9;
            }
            // A null holder makes the null-conditional selector yield null, so both settings fall
            // back to their default of -1.
            outer.Value = null;
            Assert.Equal("s5 r5 c5 s7 r7 c7 s9 r9 c9", string.Join(" ", log));
            Assert.Equal(-1, sub.Value);
            Assert.Equal(-1, ro.Value);
        }
    }
}
