namespace Migration
{
    using System.Collections.Generic;

    /// <summary>This PC's addresses named in the firewall pre-check's error (read once).</summary>
    public static class NetworkExceptionErrorManager
    {
        public static List<string> InboundBlockIPs { get; set; }
    }
}
