using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.FrameworkCore;
using Xunit;

namespace Torritix.Obviria.Configuration.Tests
{
    public class StorageTests
    {
        private enum Mode { Off, On }

        private static void ReadBack(string file, string key, string expected)
        {
            // The file is written in the background; a new storage reloads it once the save is done.
            var watch = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    if (new XmlFileStorage(file).TryGetValue(key, out string value) && value == expected)
                        return;
                }
                catch (Exception) when (watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                }
                if (watch.Elapsed > TimeSpan.FromSeconds(30))
                    throw new TimeoutException(key + " was not saved");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void XmlFileStorageSavesTypedValuesAndReloadsThem()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                var storage = new XmlFileStorage(file);
                var when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
                storage.SetValue("General\\Network", "Timeout", TimeSpan.FromMilliseconds(1234.5678));
                storage.SetValue("General", "Mode", Mode.On);
                storage.SetValue("General", "When", when);
                storage.SetValue("General", "Ports", new[] { 80, 443 });
                storage.SetValue("General", "Empty", new string[0]);
                storage.SetValue("General", "Limit", (int?) null);
                storage.SetValue("General", "Last", "done");

                ReadBack(file, "General\\Last", "done");
                var reloaded = new XmlFileStorage(file);
                Assert.True(reloaded.TryGetValue("General\\Network", "Timeout", out TimeSpan timeout));
                Assert.Equal(TimeSpan.FromMilliseconds(1234.5678), timeout);
                Assert.True(reloaded.TryGetValue("General", "Mode", out Mode mode));
                Assert.Equal(Mode.On, mode);
                Assert.True(reloaded.TryGetValue("General", "When", out DateTime stored));
                Assert.Equal(when, stored);
                Assert.True(reloaded.TryGetValue("General", "Ports", out int[] ports));
                Assert.Equal(new[] { 80, 443 }, ports);
                Assert.True(reloaded.TryGetValue("General", "Empty", out string[] empty));
                Assert.Empty(empty);
                Assert.True(reloaded.TryGetValue("General", "Limit", out int? limit));
                Assert.Null(limit);
                Assert.False(reloaded.TryGetValue("General", "Missing", out string _));

                reloaded.Remove("General", "Mode");
                reloaded.SetValue("General", "Last", "removed");
                ReadBack(file, "General\\Last", "removed");
                Assert.False(new XmlFileStorage(file).TryGetValue("General", "Mode", out Mode _));
                Assert.False(File.Exists(file + ".tmp"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void XmlFileStorageSavesAgainAfterTwoFailedSaves()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var counter = typeof(XmlFileStorage).GetField("_SaveCounter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            try
            {
                // A folder in place of the side file makes each save throw.
                Directory.CreateDirectory(file + ".tmp");
                var storage = new XmlFileStorage(file);
                for (int i = 0; i < 2; i++)
                {
                    storage.SetValue("General", "Last", "failed" + i);
                    SpinWait.SpinUntil(() => (int) counter.GetValue(storage) == 0, 5000);
                }
                Directory.Delete(file + ".tmp");

                storage.SetValue("General", "Last", "saved");
                ReadBack(file, "General\\Last", "saved");
            }
            finally
            {
                File.Delete(file);
                if (Directory.Exists(file + ".tmp")) Directory.Delete(file + ".tmp");
            }
        }

        [Fact]
        public void XmlFileStorageRefusesTypesItCannotStoreAndMalformedValues()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try
            {
                File.WriteAllText(file,
                    "<Configuration><Group Name=\"G\"><Property Name=\"P\"><Other>1</Other></Property>" +
                    "<Property Name=\"S\"><ValueList /></Property></Group></Configuration>");
                var storage = new XmlFileStorage(file);
                Assert.Throws<NotSupportedException>(() => storage.SetValue("G", "X", new object()));
                Assert.Throws<StorageIntegrityException>(() => storage.TryGetValue("G", "P", out int _));
                Assert.Throws<StorageIntegrityException>(() => storage.TryGetValue("G", "S", out int _));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void InMemoryStorageKeepsRemovesAndRefusesAnotherType()
        {
            var storage = new InMemoryStorage();
            storage.SetValue("Group", "Value", 7);
            Assert.True(storage.TryGetValue("Group", "Value", out int value));
            Assert.Equal(7, value);
            Assert.Throws<InvalidCastException>(() => storage.TryGetValue("Group", "Value", out string _));
            storage.Remove("Group", "Value");
            Assert.False(storage.TryGetValue("Group", "Value", out int _));
        }
    }
}
