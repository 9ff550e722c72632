using System;
using Microsoft.Win32;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Storage;
using Xunit;

namespace Torritix.Obviria.Configuration.RemoteStorage.Tests
{
    public class RemoteRegistryStorageTests
    {
        private enum Level { Low, High }

        [Fact]
        public void ValuesGoThroughThePrincipalRegistryService()
        {
            ServiceFactoryPool.Register("Storage.Principal", new PrincipalRegistryFactory());
            var root = "Software\\TorritixTests\\" + Guid.NewGuid().ToString("N");
            var storage = new RemoteRegistryStorage("HKEY_CURRENT_USER\\" + root);
            try
            {
                storage.SetValue("Updates", "Channel", "beta");
                storage.SetValue("Updates", "Level", Level.High);
                storage.SetValue("Updates", "Enabled", true);
                storage.SetValue("Updates", "Sources", new[] { "a", "b" });

                using (var key = Registry.CurrentUser.OpenSubKey(root + "\\Updates"))
                {
                    Assert.Equal("beta", key.GetValue("Channel"));
                    Assert.Equal(RegistryValueKind.DWord, key.GetValueKind("Level"));
                }
                Assert.True(storage.TryGetValue("Updates", "Level", out Level level));
                Assert.Equal(Level.High, level);
                Assert.True(storage.TryGetValue("Updates", "Enabled", out bool enabled));
                Assert.True(enabled);
                Assert.True(storage.TryGetValue("Updates", "Sources", out string[] sources));
                Assert.Equal(new[] { "a", "b" }, sources);

                storage.Remove("Updates", "Channel");
                Assert.False(storage.TryGetValue("Updates", "Channel", out string _));
                Assert.False(storage.TryGetValue("Missing", "Value", out int _));
                Assert.Throws<NotSupportedException>(() => storage.SetValue("Updates", "When", DateTime.Now));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(root, false);
            }
        }
    }
}
