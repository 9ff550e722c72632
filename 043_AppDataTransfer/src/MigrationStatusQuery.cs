namespace App.DataTransfer
{
    /// <summary>Repository of the migration status audit rows.</summary>
    public sealed class MigrationStatusQuery : Repository<MigrationStatusAudit>
    {
        public MigrationStatusQuery()
        {
            Context = new MigrationContext();
            Set = Context.MigrationStatusAudit;
        }
    }
}
