namespace Migration
{
    /// <summary>The state of the connection to the other PC.</summary>
    public static class ConnectionMonitor
    {
        public static ConnectionState State { get; set; }
    }
}
