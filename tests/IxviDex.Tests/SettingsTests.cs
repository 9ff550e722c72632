using System;
using System.Configuration;
using Shared;
using Xunit;

namespace IxviDex.Tests
{
    public class SettingsTests
    {
        // The protected section (Toggle.Enabled) is left out: Mono's configuration classes drop the
        // section when they protect it.
        [Fact]
        public void SettingIsAddedReadUpdatedAndDeleted()
        {
            const Toggle section = Toggle.Disabled;
            Loggers.Ensure();
            string key = "TestKey" + Guid.NewGuid().ToString("N");

            AppSettingsManager.AddSettings(section, key, "first");
            Assert.Equal("first", AppSettingsManager.GetSettings(section, key));

            AppSettingsManager.AddSettings(section, key, "ignored");
            Assert.Equal("first", AppSettingsManager.GetSettings(section, key));

            AppSettingsManager.UpdateSettings(section, key, "second");
            Assert.Equal("second", AppSettingsManager.GetSettings(section, key, false));

            AppSettingsManager.DeleteSettings(section, key);
            Assert.Throws<ConfigurationException>(() => AppSettingsManager.GetSettings(section, key));
        }

        [Fact]
        public void ShippedSettingIsRead()
        {
            Loggers.Ensure();
            Assert.Equal("20", AppSettingsManager.GetSettings(Toggle.Disabled, "CriticalBatteryPercentage"));
        }
    }
}
