using System.Collections.Generic;
using System.Linq;
using Migration;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// The new PC asks the paired old PC for its drives (names, sizes, level-1 contents), checks
    /// for files already on the new PC, maps the old drives onto its own and saves the mapping.
    /// </summary>
    public sealed class DriveMappingTests
    {
        public DriveMappingTests()
        {
            Loggers.Ensure();
        }

        [Fact]
        public void OldPcDrivesReachTheNewPcWithTheirTransferSizes()
        {
            using (var pcs = new PairedPcs(new[] { "C", "D" }, new Dictionary<string, long> { { "C", 0 }, { "E", 0 } }))
            {
                pcs.Write("old", @"C:\Data\doc.txt", 100);
                pcs.Write("old", @"D:\Data\big.bin", 1000);
                pcs.Pair();

                pcs.NewPc.RequestDriveInfo();

                Assert.Equal(new[] { "C=100", "D=1000" }, pcs.NewPc.WaitForOldPcDriveSpace());
            }
        }

        [Fact]
        public void OldPcDrivesAreMappedOntoTheNewPcDrives()
        {
            using (var pcs = new PairedPcs(new[] { "C", "D" }, new Dictionary<string, long> { { "C", 100000 }, { "E", 200000 } }))
            {
                pcs.Write("old", @"C:\Data\doc.txt", 100);
                pcs.Write("old", @"D:\Data\big.bin", 1000);
                // D goes where most of its data already is
                pcs.Write("new", @"E:\Data\big.bin", 1000);
                pcs.Pair();

                pcs.NewPc.RequestDriveInformation();

                Assert.Equal(new[] { "C=C:\\", "D=E:\\" }, pcs.NewPc.WaitForDriveMapping(2));
            }
        }

        [Fact]
        public void FilesAlreadyOnTheNewPcAreCountedAsDuplicates()
        {
            using (var pcs = new PairedPcs(new[] { "C", "D" }, new Dictionary<string, long> { { "C", 0 }, { "E", 0 } }))
            {
                pcs.Write("old", @"D:\Data\big.bin", 1000);
                pcs.Write("old", @"D:\Data\other.bin", 30);
                pcs.Write("new", @"E:\Data\big.bin", 1000);
                pcs.Pair();

                pcs.NewPc.RequestDriveInformation();

                Assert.NotNull(pcs.NewPc.WaitForDriveMapping(2));
                Assert.Equal(1000, pcs.NewPc.DuplicateSizes()[@"D:\|E:\"]);
            }
        }

        [Fact]
        public void ASavedMappingOfADriveTheOldPcNoLongerHasIsSkipped()
        {
            var newDrives = new List<DriveData> { new DriveData { Name = @"C:\", AvailableFreeSpace = 100000 } };
            var oldDrives = new List<DriveData> { new DriveData { Name = @"C:\", TransferSize = 100 } };
            // D: mapped onto itself was saved earlier; the old PC has no D: now.
            var saved = new List<App.Markers.DriveMapping> { new App.Markers.DriveMapping { OldPCDriveLetter = @"D:\", NewPCDrivePath = @"D:\" } };

            DriveChecks.MapDrives(newDrives, oldDrives, @"C:\", saved);

            Assert.Equal(new[] { "C=C:\\" }, DriveChecks.DriveList.Select(d => d.OldPCDriveLetter + "=" + d.NewPCDrivePath));
        }

        [Fact]
        public void ADriveIsNotMappedOntoItsLetterWhenAnEarlierMappingFilledThatDrive()
        {
            var newDrives = new List<DriveData> { new DriveData { Name = @"C:\", AvailableFreeSpace = 100000, DriveType = MimeLio.Common.PCDriveType.Fixed }, new DriveData { Name = @"D:\", AvailableFreeSpace = 1000, DriveType = MimeLio.Common.PCDriveType.Fixed } };
            var oldDrives = new List<DriveData> { new DriveData { Name = @"C:\", TransferSize = 800 }, new DriveData { Name = @"D:\", TransferSize = 800 } };

            // The old OS drive C: goes onto the new OS drive D:, which leaves 200 bytes there.
            DriveChecks.MapDrives(newDrives, oldDrives, @"D:\", new List<App.Markers.DriveMapping>());

            Assert.Equal(new[] { "C=D:\\", "D=C:\\" }, DriveChecks.DriveList.Select(d => d.OldPCDriveLetter + "=" + d.NewPCDrivePath.Substring(0, 3)).OrderBy(d => d));
        }

        [Fact]
        public void OldPcGathersItsDriveDataWhenItsDriveListWasReadBefore()
        {
            using (var pcs = new PairedPcs(new[] { "C" }, new Dictionary<string, long> { { "C", 0 } }))
            {
                pcs.Write("old", @"C:\Data\doc.txt", 100);
                pcs.Pair();

                Assert.True(pcs.OldPc.GatherDriveDataAfterReadingTheDriveList(), "the old PC's drive data was not gathered");
            }
        }

        [Fact]
        public void ADriveThatDoesNotFitGoesOntoTheNewPcDriveWithRoom()
        {
            using (var pcs = new PairedPcs(new[] { "C", "D" }, new Dictionary<string, long> { { "C", 100000 }, { "E", 2000 } }))
            {
                pcs.Write("old", @"C:\Data\doc.txt", 100);
                pcs.Write("old", @"D:\Data\big.bin", 5000);
                pcs.Pair();

                pcs.NewPc.RequestDriveInformation();

                // D: (5000 bytes) does not fit on E: (2000 bytes): it goes onto C: next to C:.
                Assert.Equal(new[] { "C=C:\\", "D=C:\\" }, pcs.NewPc.WaitForDriveMapping(2));
            }
        }
    }
}
