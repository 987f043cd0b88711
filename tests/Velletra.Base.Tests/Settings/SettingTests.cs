/*
 * Checks the basic callback rules of a setting: Bind reports the current value and then each real
 * change until disposed, Hook reports only changes with new and old values, and BindUntilTrue
 * stops once its callback returns true. It also covers HookOrBind, BindTo copying, Toggle, and
 * Bind on a null setting.
 */
using System.Collections.Generic;
using Velletra.Base.Settings;
using Xunit;

namespace Velletra.Base.Tests.Settings
{
    public class SettingTests
    {
        [Fact]
        public void BindLogsCurrentAndChangedValuesUntilDisposed()
        {
            var s = new Setting<int>(1);
            var log = new List<int>();
            IHook hook = s.Bind(v => log.Add(v));
            s.Value = 2;
            // The repeated 2 is not a change, and 3 comes after Dispose, so the log is 1 then 2.
            s.Value = 2;
            hook.Dispose();
            s.Value = 3;
            Assert.Equal(new[] { 1, 2 }, log);
        }

        [Fact]
        public void HookBindUntilTrueHookOrBindBindToAndToggleKeepTheirRules()
        {
            var s = new Setting<int>(1);
            var log = new List<string>();
            using (s.Hook((n, o) => log.Add($"hook {n}<-{o}"))) { s.Value = 2; }
            // The callback runs for 2 and for 3, where it returns true. It is expected not to run
            // for 4.
            s.BindUntilTrue(v => { log.Add($"until {v}"); return v >= 3; });
            s.Value = 3;
            s.Value = 4;
            // With true, the current value 4 is logged at once. With false, nothing is logged,
            // since no change happens in the scope.
            using (s.HookOrBind(true, v => log.Add($"bind {v}"))) { }
            using (s.HookOrBind(false, v => log.Add($"hooked {v}"))) { }
            Assert.Equal(new[] { "hook 2<-1", "until 2", "until 3", "bind 4" }, log);

            var copy = new Setting<int>(0);
            using (copy.BindTo(s)) { s.Value = 5; }
            s.Value = 6;
            // BindTo copies 5 while the binding is active. The 6 written after disposal is not
            // copied.
            Assert.Equal(5, copy.Value);
            var flag = new Setting<bool>(false);
            flag.Toggle();
            Assert.True(flag.Value);
            // Calling Bind on a null setting is expected to return null rather than a hook.
            Assert.Null(((IReadonlySetting<int>)null).Bind(v => { }));
        }
    }
}
