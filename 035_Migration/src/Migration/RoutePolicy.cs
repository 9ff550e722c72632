namespace Migration
{
    /// <summary>Other names the pieces use for the one control channel (<see cref="SecureNetworkTransport.Instance"/>).</summary>
    public static class RoutePolicy
    {
        public static IPeerConnection GetConnection()
        {
            return SecureNetworkTransport.Instance;
        }

        public static IPeerConnection GetInstance()
        {
            return SecureNetworkTransport.Instance;
        }

        public static IPeerConnection Invoke()
        {
            return SecureNetworkTransport.Instance;
        }
    }
}

namespace Migration
{
    using App.DataTransfer;

    /// <summary>Writes the migration's status into the CDM database (043).</summary>
    public static class StatusReporter
    {
        public static void UpdateStatus(string status)
        {
            MigrationStatusHelper.UpdateMigrationStatus(status);
        }

        public static void Report(string status)
        {
            MigrationStatusHelper.AuditMigrationStatus(status);
        }
    }
}
