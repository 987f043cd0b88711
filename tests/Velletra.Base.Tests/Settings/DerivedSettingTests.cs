/*
 * Exercises settings whose values are derived from other settings: sums, integer halving, format
 * strings, tuples, a logical AND, delegated settings with an extra dependency, rewrappable
 * wrappers and a two-input product. Each case attaches a Bind or Hook logger inside a using scope,
 * drives the inputs, and compares the log. Because the log is checked in order, a case that logs
 * too often or too rarely fails.
 */
using System;
using System.Collections.Generic;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Settings
{
    public class DerivedSettingTests
    {
        [Fact]
        public void SumAndFormatFollowTheirInputs()
        {
            var a = new Setting<int>(2);
            var b = new Setting<int>(3);
            var log = new List<int>();
            // Bind logs the current sum, 2+3=5, at once. Setting a to 4 then logs 4+3=7.
            using (a.AndTranslating(b, (x, y) => x + y).Bind(v => log.Add(v))) { a.Value = 4; }
            Assert.Equal(new[] { 5, 7 }, log);
            Assert.Equal("4 ms", new StringFormattingSetting<int>(a, "{0} ms").Value);
        }

        [Fact]
        public void DerivedSettingsRaiseOnlyRealChanges()
        {
            var a = new Setting<int>(2);
            var b = new Setting<int>(1);
            var log = new List<string>();
            // Integer halving maps both 2 and 3 to 1, so writing 3 is expected to log nothing.
            // Bind logs 1 at once, and writing 4 logs 2.
            using (a.Translating(x => x / 2).Bind(v => log.Add($"half {v}"))) { a.Value = 3; a.Value = 4; }
            var pair = new SettingTuple<int, int>(a, b);
            using (pair.Hook((n, o) => log.Add($"pair {n}<-{o}")))
            {
                // The tuple write sets a to 1 and b to 2, where both were (4, 1). The identical
                // second write must not fire the hook again.
                pair.Value = Tuple.Create(1, 2);
                pair.Value = Tuple.Create(1, 2);
            }
            var x = new Setting<bool>(true);
            using (CombiningSettingsHelpers.CombiningAnd(x, a.Translating(v => v > 0)).Hook(v => log.Add($"and {v}")))
            {
                // With x true, setting a from 1 to 0 flips the AND to False. Setting x to false
                // afterwards leaves it False, so that write is not logged.
                a.Value = 0;
                x.Value = false;
            }
            int hidden = 1;
            var clamped = new DelegatedSetting<int>(() => hidden, v => hidden = System.Math.Min(v, 10));
            var dep = new Setting<int>(0);
            // The dependency makes the getter re-read hidden when dep changes: dep=1 logs 2, and
            // dep=2 still reads 2, so it is silent. The setter clamps 50 to 10, which is logged,
            // and 60 clamps to 10 again, which is silent.
            using (clamped.WithDependencyOn(dep).Hook(v => log.Add($"dep {v}")))
            {
                hidden = 2;
                dep.Value = 1;
                dep.Value = 2;
                clamped.Value = 50;
                clamped.Value = 60;
            }
            var wrapped = new WrappedSetting<int>(a);
            using (wrapped.Hook((n, o) => log.Add($"wrapped {n}<-{o}")))
            {
                // Rewrapping from a (0) to b (2) reports 2<-0. From then on, writes to a are no
                // longer followed.
                wrapped.RewrapSetting(b);
                a.Value = 5;
            }
            // The product starts at 5*2=10 with no log, since Hook does not report the current
            // value. Setting b to 0 logs 0.
            using (new CachedValueMultiTranslatingSetting<int, int, int>(a, b, (x, y) => x * y).Hook(v => log.Add($"product {v}")))
            {
                b.Value = 0;
            }
            Assert.Equal("half 1|half 2|pair (1, 2)<-(4, 1)|and False|dep 2|dep 10|wrapped 2<-0|product 0", string.Join("|", log));
            // An AND over no inputs is expected to read true.
            Assert.True(CombiningSettingsHelpers.CombiningAnd().Value);
        }
    }
}
