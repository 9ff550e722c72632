using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>Settings migration: the controller between two paired PCs, the registry export/import with its HMAC.</summary>
    public sealed class SettingsMigrationTests
    {
        [Fact]
        public void SettingWithoutDefinitionFailsWithItsExportCode()
        {
            // The settings definitions (SettingsExport.json) are not shipped in this tree.
            string[] selected = { "47ca525a-6060-44c2-9a64-19515a3758c1" };
            using (var peers = new PairedPeers())
            {
                peers.OldPc.StartSettingsMigration(false, new string[0]);
                peers.NewPc.StartSettingsMigration(true, selected);

                string[] results = peers.NewPc.WaitForSettingsMigration(selected);

                Assert.Equal("SettingsMigrationStart", peers.OldPc.WaitForResponse());
                Assert.Contains(selected[0] + " Selected  0", results);
                Assert.Contains(selected[0] + " Export Failed 2406", results);
            }
        }

        [Fact]
        public void RegistryExportIsImportedOnlyWithItsHmac()
        {
            Loggers.Ensure();
            MigrationSettings.SharedSecret = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            string keyPath = @"Software\CalvaDexTest-" + Guid.NewGuid().ToString("N");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath))
            {
                key.SetValue("Name", "value");
                key.SetValue("Count", 7, RegistryValueKind.DWord);
            }

            string file = Path.Combine(Path.GetTempPath(), "CalvaDexReg-" + Guid.NewGuid().ToString("N") + ".reg");
            var registry = new RegistryFileManager(new RegCommandRunner());
            byte[] hmac = null;
            Assert.True(registry.ValidateActivation(true, string.Empty, string.Empty, string.Empty, string.Empty, @"HKEY_CURRENT_USER\" + keyPath, file, ref hmac));
            Registry.CurrentUser.DeleteSubKeyTree(keyPath);

            Assert.False(registry.VerifyChecksums(file, new List<byte[]> { new byte[32] }));
            Assert.Null(Registry.CurrentUser.OpenSubKey(keyPath));
            Assert.True(registry.VerifyChecksums(file, new List<byte[]> { hmac }));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
            {
                Assert.Equal("value", key.GetValue("Name"));
                Assert.Equal(7, key.GetValue("Count"));
            }

            Registry.CurrentUser.DeleteSubKeyTree(keyPath);
        }
    }
}
