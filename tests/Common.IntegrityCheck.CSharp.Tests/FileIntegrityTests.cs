using System.IO;
using Common.IntegrityCheck.CSharp;
using NLog;
using Xunit;

public class FileIntegrityTests
{
    [Fact]
    public void ManifestPassesUntilAFileChanges()
    {
        var dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(Path.Combine(dir, "bin"));
        File.WriteAllText(Path.Combine(dir, "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(dir, "bin", "b.dll"), "beta");
        var manifest = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(manifest, new FileIntegrity().buildIntegrityJSON(dir));
        var log = LogManager.GetLogger("test");

        Assert.True(FileIntegrity.checkDirectoryIntegrity(log, manifest, dir));
        File.WriteAllText(Path.Combine(dir, "bin", "b.dll"), "changed");
        Assert.False(FileIntegrity.checkDirectoryIntegrity(log, manifest, dir));
    }
}
