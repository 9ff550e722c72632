namespace Migration
{
    /// <summary>Another name the pieces use for the one control channel (<see cref="SecureNetworkTransport.Instance"/>).</summary>
    public static class RoutePolicy
    {
        public static IPeerConnection GetConnection()
        {
            return SecureNetworkTransport.Instance;
        }
    }
}

namespace Migration
{
    /// <summary>Writes a line that another PC logged at its level, through the logger's log4net log.</summary>
    public static class ForwardedLogWriter
    {
        public static void Log(this ILogger logger, string level, string line)
        {
            var log = logger.Logger;
            if (log == null || string.IsNullOrWhiteSpace(line))
            {
                return;
            }

            switch ((level ?? string.Empty).ToUpperInvariant())
            {
                case "DEBUG": log.Debug(line); break;
                case "WARN": log.Warn(line); break;
                case "ERROR": log.Error(line); break;
                case "FATAL": log.Fatal(line); break;
                default: log.Info(line); break;
            }
        }
    }
}
