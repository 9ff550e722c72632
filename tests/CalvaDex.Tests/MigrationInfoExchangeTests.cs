using System.Collections.Generic;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>Migration information between two paired PCs: the folder tree and the prepared notice.</summary>
    public sealed class MigrationInfoExchangeTests
    {
        [Fact]
        public void FolderTreeOfAnOldPcFolderReachesTheNewPc()
        {
            using (var pcs = new PairedPcs(new[] { "C", "D" }, new Dictionary<string, long> { { "C", 0 } }))
            {
                pcs.Write("old", @"D:\Data\a.txt", 3);
                pcs.Write("old", @"D:\Data\Sub\b.bin", 5);
                pcs.Pair();

                Assert.Equal(new[] { @"D:\Data", @"D:\Data\a.txt=3", @"D:\Data\Sub\=5" }, pcs.NewPc.FolderTree(@"D:\Data"));
            }
        }

        [Fact]
        public void OnlyMigrationInfoPreparedRaisesPreparedOnSource()
        {
            using (var pcs = new PairedPcs(new[] { "C" }, new Dictionary<string, long> { { "C", 0 } }))
            {
                pcs.Pair();
                pcs.NewPc.ListenForPreparedOnSource();

                pcs.OldPc.SendMigrationInfoPrepared("RecalculateSpaceInfo");
                Assert.False(pcs.NewPc.WaitForPreparedOnSource(3));

                pcs.OldPc.SendMigrationInfoPrepared("MigrationInfo");
                Assert.True(pcs.NewPc.WaitForPreparedOnSource(30));
            }
        }
    }
}
