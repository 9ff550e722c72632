using System.IO;
using System.Linq;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// Old PC side of the migration information: the file search and the folder sizes over a
    /// synthetic drive D: (a folder of this machine, setting DriveLetterFolders).
    /// </summary>
    public sealed class MigrationInfoTests
    {
        private const string DriveD = "/tmp/calvadex-drives/D";

        public MigrationInfoTests()
        {
            Loggers.Ensure();
            Directory.CreateDirectory("/tmp/calvadex-drives/C");
            if (Directory.Exists(DriveD))
            {
                Directory.Delete(DriveD, true);
            }

            Write("Data/a.txt", 3);
            Write("Data/Sub/b.bin", 5);
            Write("Data/Sub/Deeper/c.bin", 7);
            Write("Data/$Recycle.Bin/old.txt", 11);
            Write("Photos/p.jpg", 13);
            Write("Photos/Trips/t.jpg", 17);
            EverythingSearchService.Instance.OpenShell();
        }

        private static void Write(string relative, int size)
        {
            string path = Path.Combine(DriveD, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[size]);
        }

        [Fact]
        public void FileSearchListsTheNextLevelWithSizesAndLeavesOutExcludedNames()
        {
            var entries = EverythingSearchService.Instance.SearchFilesAsync(@"D:\Data", false, false).Result;

            Assert.Equal(new[] { @"D:\Data\a.txt", @"D:\Data\Sub" }, entries.Select(e => e.Path).ToArray());
            Assert.Equal(new[] { "a.txt", "Sub" }, entries.Select(e => e.Name).ToArray());
            Assert.Equal(new long[] { 3, 12 }, entries.Select(e => e.Size).ToArray());
            Assert.Equal(new[] { EntryKind.File, EntryKind.Folder }, entries.Select(e => e.FileSystemObjectType).ToArray());
        }

        [Fact]
        public void FolderSizesComeFromTheSearchAndAMissingFolderGivesNoEntries()
        {
            var calculator = new FolderSizeCalculator(EverythingSearchService.Instance);

            var entries = calculator.GetNextLevelFileSystemEntriesAsync(@"D:\Photos\").Result;
            var missing = calculator.GetNextLevelFileSystemEntriesAsync(@"D:\Nowhere").Result;

            Assert.Equal(new[] { "p.jpg", "Trips" }, entries.Select(e => e.Name).ToArray());
            Assert.Equal(new long[] { 13, 17 }, entries.Select(e => e.Size).ToArray());
            Assert.Empty(missing);
        }
    }
}
