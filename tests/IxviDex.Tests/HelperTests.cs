using System.Collections.Generic;
using Shared;
using Xunit;

namespace IxviDex.Tests
{
    public class HelperTests
    {
        [Fact]
        public void FillCoversLengthItemsFromTheStart()
        {
            var items = new int[8];
            items.Fill(7, 2, 5);
            Assert.Equal(new[] { 0, 0, 7, 7, 7, 7, 7, 0 }, items);
        }

        [Fact]
        public void JsonMessageIsReadAndWrittenByPath()
        {
            Dictionary<object, object> message = "{\"MetaData\":{\"Source\":\"Core\",\"Version\":2},\"MessageHeader\":{\"Command\":\"Get\",\"Items\":[\"a\",\"b\"]}}".ToFlatDictionary();

            Assert.Equal("Core", message.GetByPath(ProtocolConstants.MetaDataSource));
            Assert.Equal("Get", message.GetByPath(ProtocolConstants.Command));
            message.SetByPath("MessageHeader.Status", "Done");
            message.SetByPath("MessageDetails.Note", "x");

            Assert.Equal(
                "{\"MetaData\":{\"Source\":\"Core\",\"Version\":2},\"MessageHeader\":{\"Command\":\"Get\",\"Items\":[\"a\",\"b\"],\"Status\":\"Done\"},\"MessageDetails\":{\"Note\":\"x\"}}",
                message.ToTypeNameString());
        }

        [Fact]
        public void SameNamedLevelsAndEmptyArraysAreReadAndWrittenByPath()
        {
            const string json = "{\"Data\":{\"Data\":\"x\"},\"Items\":[\"a\"],\"None\":[]}";
            Dictionary<object, object> message = json.ToFlatDictionary();

            Assert.Equal("x", message.GetByPath("Data.Data"));
            Assert.Equal(json, message.ToTypeNameString());
        }
    }
}

namespace IxviDex.Tests
{
    public class SignatureTests
    {
        [Fact]
        public void UnsignedOrAlteredFilesAreRefused()
        {
            Loggers.Ensure();
            string directory = System.IO.Path.GetDirectoryName(typeof(SignatureTests).Assembly.Location);
            string signed = System.IO.Path.Combine(directory, "xunit.core.dll");
            string altered = System.IO.Path.Combine(Loggers.Directory, "altered.dll");
            System.IO.Directory.CreateDirectory(Loggers.Directory);
            byte[] image = System.IO.File.ReadAllBytes(signed);
            image[3000] ^= 0xFF;
            System.IO.File.WriteAllBytes(altered, image);

            Assert.False(SignatureValidator.ValidateFile(System.IO.Path.Combine(directory, "IxviDex.dll")));
            Assert.False(SignatureValidator.ValidateFile(altered));
            Assert.False(SignatureValidator.ValidateFile(System.IO.Path.Combine(directory, "missing.dll")));
        }
    }
}

namespace IxviDex.Tests
{
    public class ExpiryTests
    {
        [Fact]
        public void ItemsAddedOneAfterAnotherExpireAfterTheirTime()
        {
            Loggers.Ensure();
            using (var items = new ExpiryDictionary<string, int>(20, System.TimeSpan.FromMilliseconds(1000)))
            {
                // Started before the adds: neither item may be gone before its expiration on this clock.
                var clock = System.Diagnostics.Stopwatch.StartNew();
                Assert.True(items.AddWithExpiry("first", 1));
                System.Threading.Thread.Sleep(5);
                Assert.True(items.AddWithExpiry("second", 2));
                int value;
                Assert.True(items.TryGetValue("second", out value));

                while ((items.TryGetValue("first", out value) || items.TryGetValue("second", out value)) && clock.ElapsedMilliseconds < 30000)
                {
                    System.Threading.Thread.Sleep(20);
                }

                Assert.False(items.TryGetValue("first", out value));
                Assert.False(items.TryGetValue("second", out value));
                Assert.True(clock.ElapsedMilliseconds >= 1000);
            }
        }

        [Fact]
        public void DictionaryWithDefaultValuesCanBePausedResumedAndGivenAnInterval()
        {
            Loggers.Ensure();
            using (var items = new ExpiryDictionary<string, int>())
            {
                items.Expiration = System.TimeSpan.FromMinutes(10);
                items.PauseExpiry();
                items.CheckIntervalMs = 20;
                items.ResumeExpiry();
                Assert.Equal(20, items.CheckIntervalMs);
            }
        }
    }
}

namespace IxviDex.Tests
{
    public class CommandTests
    {
        [Fact]
        public void CommandThatFailsIsNotReportedAsSuccess()
        {
            Loggers.Ensure();
            string output = string.Empty;
            // cmd.exe exits with 3 where it exists; elsewhere the process cannot start at all.
            Assert.Equal(1, new CommandProcessor().RunCommandWithOutput("/c exit 3", ref output));
        }
    }
}
