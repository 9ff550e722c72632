/*
 * Builds migration pre-check responses for three machine conditions: power and battery, network
 * connectivity, and the operating system version. Each static method creates a new
 * MigrationResponse with an empty SystemInfo and fills exactly one slot (Battery, Network or OS).
 * That slot holds a success flag, a message looked up in SystemCheckMessages by error code, and a
 * failure code in most non-passing branches. The method then logs the outcome and reports a
 * migratable or non-migratable status through StatusReporter. The methods share only the logger
 * and the reporter, so they can be called in any order.
 */
namespace Migration
{
    using MimeLio.PreCheck.Out;
    using System;
    using System.Globalization;
    using App.Markers;

    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        /// <summary>
        /// Passes when PowerLineStatus is "1", or when it is "0" and BatteryLifePercent is at least
        /// the configured CriticalBatteryPercentage; any other status string, or a level under the
        /// threshold, fails. For example, with a threshold of 20, status "0" and percent "35" pass
        /// (35 &gt;= 20), while percent "15" falls to BatteryCritical.
        /// </summary>
        public static MigrationResponse CheckBattery(BatteryRequest batteryRequest)
        {
            logger.Info(logType, "Precheck : Preparing Battery message");
            MigrationResponse p = new MigrationResponse();
            p.Precheck = new SystemInfo();
            if (batteryRequest != null)
            {
                // Both percentages are parsed with Convert.ToInt32 using the invariant culture, so
                // a non-numeric percent string throws a FormatException instead of falling through
                // to the failure branch.
                if (string.Equals(batteryRequest.PowerLineStatus, "1", StringComparison.InvariantCultureIgnoreCase))
                {
                    SystemInfo pm = p.Precheck;
                    CheckResultBase bcm = new CheckResultBase();
                    bcm.Success = true;
                    bcm.Details = SystemCheckMessages.Messages[ErrorCode.PcOnAcPower].Message;
                    pm.Battery = bcm;
                }
                else if (string.Equals(batteryRequest.PowerLineStatus, "0", StringComparison.InvariantCultureIgnoreCase) && (Convert.ToInt32(batteryRequest.BatteryLifePercent, CultureInfo.InvariantCulture) >= Convert.ToInt32(ConfigReader.GetSetting(SettingScope.Default, "CriticalBatteryPercentage", true), CultureInfo.InvariantCulture)))
                {
                    SystemInfo pm = p.Precheck;
                    CheckResultBase bcm = new CheckResultBase();
                    bcm.Success = true;
                    bcm.Details = SystemCheckMessages.Messages[ErrorCode.NotOnAcPower].Message;
                    // This branch counts as a pass, yet it still sets a non-zero FailureCode, so
                    // callers that look only at FailureCode will see a code here.
                    bcm.FailureCode = 0x9a0;
                    pm.Battery = bcm;
                }
                else
                {
                    SystemInfo pm = p.Precheck;
                    CheckResultBase bcm = new CheckResultBase();
                    bcm.Success = false;
                    bcm.Details = SystemCheckMessages.Messages[ErrorCode.BatteryCritical].Message;
                    bcm.FailureCode = 0x9a1;
                    pm.Battery = bcm;
                }
            }
            else
            {
                // A missing request gets the same result and code as a critically low battery.
                SystemInfo pm = p.Precheck;
                CheckResultBase bcm = new CheckResultBase();
                bcm.Success = false;
                bcm.Details = SystemCheckMessages.Messages[ErrorCode.BatteryCritical].Message;
                bcm.FailureCode = 0x9a1;
                pm.Battery = bcm;
            }
            logger.Info(logType, string.Concat("Precheck : Battery message formed, battery status:", p.Precheck.Battery.Details));
            // The reported status depends only on Success, so the on-battery-above-threshold case
            // is reported as migratable.
            StatusReporter.Report((p.Precheck.Battery.Success ? MigrationStatusCodes.CommonMigrationStatus.MigratableBatteryStatus : MigrationStatusCodes.CommonMigrationStatus.NonMigratableBatteryStatus).ToString());
            return p;
        }

        /// <summary>
        /// Fails only when both the LAN name and the Wifi name are empty. For example, LAN name ""
        /// with Wifi name "HomeNet" passes, and the empty LAN name is still copied into the result.
        /// </summary>
        public static MigrationResponse CheckNetwork(NetworkRequest networkRequest)
        {
            logger.Info(logType, "Precheck : Preparing Network message");
            MigrationResponse p = new MigrationResponse();
            p.Precheck = new SystemInfo();
            if (string.IsNullOrEmpty(networkRequest != null ? networkRequest.Lan.LanName : StringHolder.Text) && string.IsNullOrEmpty(networkRequest.Wifi.WifiName))
            {
                SystemInfo pm = p.Precheck;
                ConnectivityResult ncm = new ConnectivityResult();
                ncm.Success = false;
                ncm.Details = SystemCheckMessages.Messages[ErrorCode.NoNetworkConnection].Message;
                ncm.FailureCode = 0x9b2;
                pm.Network = ncm;
            }
            else
            {
                SystemInfo pm = p.Precheck;
                ConnectivityResult ncm = new ConnectivityResult();
                ncm.Success = true;
                ncm.Details = SystemCheckMessages.Messages[ErrorCode.ConnectedToNetwork].Message;
                // ncm1 and ncm2 are the same object as ncm, so the Lan and Wifi values set through
                // them end up in the result stored in pm.Network.
                ConnectivityResult ncm1 = ncm;
                LanguageSetting interfaceInformation = new LanguageSetting();
                // Interface name and type both come from the request's LAN entry.
                interfaceInformation.LanName = networkRequest.Lan.LanName;
                interfaceInformation.Type = networkRequest.Lan.Type;
                ncm1.Lan = interfaceInformation;
                ConnectivityResult ncm2 = ncm;
                WifiStatus macAddress = new WifiStatus();
                // The Wifi fields are all filled from the request's Wifi entry.
                macAddress.WifiName = networkRequest.Wifi.WifiName;
                macAddress.Type = networkRequest.Wifi.Type;
                macAddress.Authenticated = networkRequest.Wifi.Authenticated;
                ncm2.Wifi = macAddress;
                pm.Network = ncm;
            }
            // The network log line records the Success boolean rather than the message text.
            logger.Info(logType, string.Concat("Precheck : Network message formed, Network status:", p.Precheck.Network.Success));
            StatusReporter.Report((p.Precheck.Network.Success ? MigrationStatusCodes.CommonMigrationStatus.MigratableNetworkAdapters : MigrationStatusCodes.CommonMigrationStatus.NonMigratableNetworkAdapters).ToString());
            return p;
        }

        /// <summary>
        /// With useAllowRules set, only names containing "Windows 10" pass. Without it, names
        /// containing "Windows 10", "Windows 8.1" or "Windows 8" pass, each with its own message,
        /// and everything else fails with the below-version-8 message. The matching uses
        /// case-sensitive Contains, so "Microsoft Windows 10 Pro" passes but "windows 10" does not.
        /// </summary>
        public static MigrationResponse CheckOperatingSystem(bool useAllowRules, OsInfo osInfo)
        {
            logger.Info(logType, "Precheck : Preparing OS info");
            MigrationResponse p = new MigrationResponse();
            p.Precheck = new SystemInfo();
            // When osInfo is null, the fallback text goes through the same substring tests as a
            // real name.
            string x = osInfo != null ? osInfo.OSName : StringHolder.Text;
            if (useAllowRules)
            {
                if (x.Contains("Windows 10"))
                {
                    SystemInfo pm = p.Precheck;
                    CheckResultBase ocm = new CheckResultBase();
                    ocm.Success = true;
                    ocm.Details = SystemCheckMessages.Messages[ErrorCode.OsWindows10].Message;
                    pm.OS = ocm;
                }
                else
                {
                    SystemInfo pm = p.Precheck;
                    CheckResultBase ocm = new CheckResultBase();
                    ocm.Success = false;
                    ocm.Details = SystemCheckMessages.Messages[ErrorCode.RequiresWindows10].Message;
                    ocm.FailureCode = 0x9b3;
                    pm.OS = ocm;
                }
            }
            else if (!(x.Contains("Windows 10") || x.Contains("Windows 8") || x.Contains("Windows 8.1")))
            {
                SystemInfo pm = p.Precheck;
                CheckResultBase ocm = new CheckResultBase();
                ocm.Success = false;
                ocm.Details = SystemCheckMessages.Messages[ErrorCode.OsBelowVersion8].Message;
                ocm.FailureCode = 0x9a9;
                pm.OS = ocm;
            }
            else if (x.Contains("Windows 10"))
            {
                SystemInfo pm = p.Precheck;
                CheckResultBase ocm = new CheckResultBase();
                ocm.Success = true;
                ocm.Details = SystemCheckMessages.Messages[ErrorCode.OsWindows10].Message;
                pm.OS = ocm;
            }
            else if (x.Contains("Windows 8.1"))
            {
                SystemInfo pm = p.Precheck;
                CheckResultBase ocm = new CheckResultBase();
                ocm.Success = true;
                ocm.Details = SystemCheckMessages.Messages[ErrorCode.OsWindows81].Message;
                pm.OS = ocm;
            }
            else if (x.Contains("Windows 8"))
            {
                SystemInfo pm = p.Precheck;
                CheckResultBase ocm = new CheckResultBase();
                ocm.Success = true;
                ocm.Details = SystemCheckMessages.Messages[ErrorCode.OsWindows8].Message;
                pm.OS = ocm;
            }
            // Every branch above assigns pm.OS: the rejection test leaves only names containing
            // one of the three versions, and each of them has its own branch. This means
            // OS.Details is set by the time it is logged.
            logger.InfoFormat(logType, "Precheck : OS message formed, OS Found: <#{0}#>", p.Precheck.OS.Details);
            StatusReporter.Report((p.Precheck.OS.Success ? MigrationStatusCodes.CommonMigrationStatus.SupportedWindowsOs : MigrationStatusCodes.CommonMigrationStatus.UnsupportedWindowsOs).ToString());
            return p;
        }
    }
}
