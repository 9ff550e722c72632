/*
 * Replaces any existing NLog configuration with a single file target,
 * CommonApplicationData\PCDr\Installer\Logs\installer.log, which receives messages from every
 * logger at logLevel and above.
 */
using Common;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace Installer
{
    class Logging
    {
        public static Logger Log = LogManager.GetCurrentClassLogger();

        public static void configureLogging(LogLevel logLevel)
        {
            var config = new LoggingConfiguration();

            var logfile = new FileTarget("FileTarget");
            config.AddTarget(logfile);
            logfile.FileName = "${specialfolder:folder=CommonApplicationData}/PCDr/Installer/Logs/installer.log";
            // Each line holds the process and thread ids, the timestamp, the short logger name
            // padded to 20, the level padded to 5, the message, and the full exception text on a
            // new line.
            logfile.Layout = "${processid}:${threadid} | ${longdate} | ${pad:padding=-20:fixedLength=false:inner=${logger:shortName=true}} | ${pad:padding=-5:fixedLength=false:inner=${level}} | ${message}${onexception:${newline}${exception:format=tostring}}";

            var rule2 = new LoggingRule("*", logLevel, logfile);
            config.LoggingRules.Add(rule2);

            LogManager.Configuration = config;
        }
    }
}
