/*
 * Counts Set calls against Unset calls: the flag stays set while any Set has not been undone. Set
 * returns true only when the flag goes from clear to set, and Unset returns true when the flag
 * ends up clear. IsSetSetting follows IsSet and raises ChangedEvent only on a real change.
 */
using Velletra.Base.Math;
using Xunit;

namespace Velletra.Base.Tests.Math
{
    public class CountedBoolTests
    {
        [Fact]
        public void StaysSetUntilEverySetIsUndone()
        {
            var flag = new CountedBool();
            Assert.True(flag.Set());
            Assert.False(flag.Set());
            // Unset returns false while another Set is still outstanding.
            Assert.False(flag.Unset());
            Assert.True(flag.IsSet);
            Assert.True(flag.IsSetSetting.Value);
            Assert.True(flag.Unset());
            Assert.False(flag.IsSet);
            Assert.False(flag.IsSetSetting.Value);
        }

        [Fact]
        public void SettingNotifiesOnlyOnChangeAndUnmatchedUnsetStaysClear()
        {
            var flag = new CountedBool();
            int changes = 0;
            flag.IsSetSetting.ChangedEvent += (_, _) => changes++;
            // Unset on a clear flag returns true, leaves the flag clear and raises no event.
            Assert.True(flag.Unset());
            flag.Set();
            flag.Set();
            flag.Set();
            Assert.Equal(1, changes);
            // ForceUnset clears all three outstanding Sets at once, returns false and raises one
            // change.
            Assert.False(flag.ForceUnset());
            Assert.Equal((false, false, 2), (flag.IsSet, flag.IsSetSetting.Value, changes));
            // The count starts over, so the next Set reports the change again.
            Assert.True(flag.Set());
        }
    }
}
