using System;
using System.IO;
using System.Text;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Xunit;

namespace Torritix.Obviria.Update.Tests
{
    public class LogAndCatalogReadingTests
    {
        private static string ReadInChunks(string path, int size)
        {
            var bytes = new MemoryStream();
            using (var stream = new ActivityLogStream(path, null, Language.English))
            {
                var buffer = new byte[size];
                int read;
                // Bounded: a stream that never ends stops here too.
                while ((read = stream.Read(buffer, 0, size)) > 0 && bytes.Length < 4096)
                    bytes.Write(buffer, 0, read);
            }
            return Encoding.Unicode.GetString(bytes.ToArray());
        }

        [Fact]
        public void ActivityLogReadInOddByteCountsGivesTheSameText()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-16\"?><LogEntries><LogEntry><message>Checking for updates</message></LogEntry></LogEntries>", Encoding.Unicode);
            try
            {
                var whole = ReadInChunks(path, 4096);
                Assert.Contains("<message>Checking for updates</message>", whole);
                Assert.Equal(whole, ReadInChunks(path, 7));
                Assert.Equal(whole, ReadInChunks(path, 1));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SystemCatalogHashAfterAnEmptyElementIsRead()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            File.WriteAllText(path, "<Manifest baseLocation=\"http://127.0.0.1/\" baseLocationAccessProtocols=\"HTTP\"><Notes/>" +
                "<InventoryComponent vendorVersion=\"1.2\" path=\"inv.exe\"><Cryptography><Hash algorithm=\"SHA256\">abc</Hash></Cryptography></InventoryComponent></Manifest>");
            try
            {
                Assert.Equal("abc", CatalogDomain.GetCatalogInformationFromSystemCatalog(path).HashDictionary[HashType.SHA256]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
