/*
 * Confirms that off Windows the settings store is inert: getters return defaults and setters have
 * no effect.
 */
using System;
using Velletra.Base.Core;
using Xunit;

namespace Velletra.Base.Tests.Core
{
    public class SystemSettingsTests
    {
        [Fact]
        public void WithoutTheRegistryGettersGiveDefaultsAndSettersChangeNothing()
        {
            if (OperatingSystem.IsWindows())
                return; // on Windows the setters would write to the user's registry
            Assert.False(SystemSettings.EnableVerboseLogging);
            SystemSettings.EnableTaskLogExport = true;
            SystemSettings.EnablePropertyLogExport = true;
            SystemSettings.DataPathOverride = "/tmp/x";
            // Each value reads back unchanged after being set, so nothing was stored.
            Assert.False(SystemSettings.EnableTaskLogExport);
            Assert.False(SystemSettings.EnablePropertyLogExport);
            Assert.Null(SystemSettings.DataPathOverride);
            Assert.Null(SystemSettings.GetDataPathKey());
        }
    }
}
