namespace CdmController.Workers
{
    using MessageRouting;

    /// <summary>Transfer side of the CDM: ends the running migration job on terminate.</summary>
    public static class TransferWorker
    {
        public static void CleanUp()
        {
            MigrationState.Instance.IsMigrationActive = false;
            MigrationState.Instance.MigrationJobId = null;
        }
    }
}
