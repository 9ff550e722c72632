namespace App.DataTransfer
{
    /// <summary>
    /// Repository for the database version entries.
    /// </summary>
    public sealed class VersionMigrationStore : Repository<Version>
    {
        public VersionMigrationStore()
        {
            // Each store creates its own context, so changes here are not visible to other stores'
            // tracked entities until they reload.
            Context = new MigrationContext();
            Set = Context.Set<Version>();
        }
    }
}
