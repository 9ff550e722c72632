using System.Collections.Generic;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// The new PC asks the paired old PC for its drives (names, sizes, level-1 contents), checks
    /// for files already on the new PC, maps the old drives onto its own and saves the mapping.
    /// </summary>
    public sealed class DriveMappingTests
    {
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
    }
}
