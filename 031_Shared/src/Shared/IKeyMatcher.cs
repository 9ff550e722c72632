namespace Shared
{
    /// <summary>
    /// Implemented by MigrationZipper: packages the first path into the second.
    /// </summary>
    public interface IKeyMatcher
    {
        bool Matches(string pathToMigrationFiles, string zippedFileDestination);
    }
}
