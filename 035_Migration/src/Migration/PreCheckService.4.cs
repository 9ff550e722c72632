namespace Migration
{
    using MimeLio.PreCheck.Out;
    using System;

    public sealed partial class PreCheckService : IMigrationPreCheck, IPreCheckService
    {
        /// <summary>
        /// Builds a battery response with exactly one message; the reported status is read back
        /// from that message, so every path must set it.
        /// </summary>
        public static MigrationResponse CheckBattery(BatteryRequest batteryRequest)
        {
            logger.Info(logType, "Precheck : Preparing Battery message");
            MigrationResponse p = DefaultHolder12.Call();
            SharedHolder072.Invoke(p, new MigrationResponseHolder());
            // A null request is not an error here; it gets the same failing BatteryCritical
            // message and 0x9a1 code as a low battery.
            if (batteryRequest != null)
            {
                // "1" passes with no code attached. For "0", the percentage is compared
                // inclusively against the CriticalBatteryPercentage setting. For example, with a
                // setting of 20, a value of 20 passes and 19 fails. Any value other than "1" or
                // "0" falls through to the critical branch.
                if (ZipArchiveReader.Invoke(TelemetryReader.Invoke(batteryRequest), "1", StringComparison.InvariantCultureIgnoreCase))
                {
                    MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                    MessageRecord bcm = new MessageRecord();
                    Holder027.Invoke(bcm, true);
                    MessageTextHolder.Invoke(bcm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.PcOnAcPower)));
                    SingletonHolder35.Invoke(pm, bcm);
                }
                else if (ZipArchiveReader.Invoke(TelemetryReader.Invoke(batteryRequest), "0", StringComparison.InvariantCultureIgnoreCase) && (InstanceHolder085.Call(SingletonHolder123.Invoke(batteryRequest), SentinelHolder023.Call()) >= NumberParser.Call(ConfigReader.GetSetting(SettingScope.Default, "CriticalBatteryPercentage", true), SentinelHolder023.Call())))
                {
                    // On battery with enough charge, the check still passes but carries code 0x9a0
                    // to mark that it is not on mains power.
                    MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                    MessageRecord bcm = new MessageRecord();
                    Holder027.Invoke(bcm, true);
                    MessageTextHolder.Invoke(bcm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.NotOnAcPower)));
                    SingletonHolder106.Invoke(bcm, 0x9a0);
                    SingletonHolder35.Invoke(pm, bcm);
                }
                else
                {
                    MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                    MessageRecord bcm = new MessageRecord();
                    Holder027.Invoke(bcm, false);
                    MessageTextHolder.Invoke(bcm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.BatteryCritical)));
                    SingletonHolder106.Invoke(bcm, 0x9a1);
                    SingletonHolder35.Invoke(pm, bcm);
                }
            }
            else
            {
                MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                MessageRecord bcm = new MessageRecord();
                Holder027.Invoke(bcm, false);
                MessageTextHolder.Invoke(bcm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.BatteryCritical)));
                SingletonHolder106.Invoke(bcm, 0x9a1);
                SingletonHolder35.Invoke(pm, bcm);
            }
            // The log and status report read the message back from the response, so they must stay
            // after the branches that attach it.
            logger.Info(logType, Holder12.Call("Precheck : Battery message formed, battery status:", NetworkInterfaceInfo.Invoke(SharedHolder042.Invoke(SentinelHolder056.Invoke(p)))));
            StatusReporter.Report((ServiceHolder15.Invoke(SharedHolder042.Invoke(SentinelHolder056.Invoke(p))) ? MigrationStatusCodes.CommonMigrationStatus.MigratableBatteryStatus : MigrationStatusCodes.CommonMigrationStatus.NonMigratableBatteryStatus).ToString());
            return p;
        }

        /// <summary>
        /// Builds a network response with a single network message. The reported status comes from
        /// that message's flag.
        /// </summary>
        public static MigrationResponse CheckNetwork(NetworkRequest networkRequest)
        {
            logger.Info(logType, "Precheck : Preparing Network message");
            MigrationResponse p = DefaultHolder12.Call();
            SharedHolder072.Invoke(p, new MigrationResponseHolder());
            // When the request is null, StringHolder.Text stands in for the interface value in the
            // first test. When both tests hold, the result is NoNetworkConnection with code 0x9b2.
            if (SingletonHolder79.Call(networkRequest != null ? ServiceHolder128.Invoke(Holder55.Call(networkRequest)) : StringHolder.Text) && SingletonHolder79.Call(MacAddressHolder.Invoke(InstanceHolder59.Invoke(networkRequest))))
            {
                MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                NetworkMessage ncm = new NetworkMessage();
                SharedHolder492.Invoke(ncm, false);
                InstanceHolder052.Invoke(ncm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.NoNetworkConnection)));
                PermissionChecker.Invoke(ncm, 0x9b2);
                GatewayRegistry.Invoke(pm, ncm);
            }
            else
            {
                MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                NetworkMessage ncm = new NetworkMessage();
                SharedHolder492.Invoke(ncm, true);
                InstanceHolder052.Invoke(ncm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.ConnectedToNetwork)));
                // ncm1 and ncm2 are the same message as ncm. Interface and address details are
                // attached to it before it is handed to the response.
                NetworkMessage ncm1 = ncm;
                NetworkInfo interfaceInformation = new NetworkInfo();
                // Interface name and the second interface field both come from the same Holder55
                // value of the request.
                InterfaceNameHolder.Invoke(interfaceInformation, ServiceHolder128.Invoke(Holder55.Invoke(networkRequest)));
                SharedHolder022.Invoke(interfaceInformation, ProtectedInstanceHolder131.Invoke(Holder55.Invoke(networkRequest)));
                InterfaceInfoHolder.Invoke(ncm1, interfaceInformation);
                NetworkMessage ncm2 = ncm;
                NetworkStatus macAddress = new NetworkStatus();
                // The NetworkStatus fields are all filled from the same InstanceHolder59 value of
                // the request.
                SharedHolder84.Invoke(macAddress, MacAddressHolder.Invoke(InstanceHolder59.Invoke(networkRequest)));
                ResponseParser.Invoke(macAddress, ProtectedInstanceHolder28.Invoke(InstanceHolder59.Invoke(networkRequest)));
                SharedHolder24.Invoke(macAddress, SharedHolder76.Invoke(InstanceHolder59.Invoke(networkRequest)));
                InstanceHolder078.Invoke(ncm2, macAddress);
                GatewayRegistry.Invoke(pm, ncm);
            }
            logger.Info(logType, Holder12.Call("Precheck : Network message formed, Network status:", InstanceHolder108.Invoke(Holder0462.Invoke(SentinelHolder056.Invoke(p)))));
            // Adapters are reported as migratable or not according to the flag set in the branch
            // above.
            StatusReporter.Report((SentinelHolder082.Invoke(Holder0462.Invoke(SentinelHolder056.Invoke(p))) ? MigrationStatusCodes.CommonMigrationStatus.MigratableNetworkAdapters : MigrationStatusCodes.CommonMigrationStatus.NonMigratableNetworkAdapters).ToString());
            return p;
        }

        /// <summary>
        /// With useAllowRules, only Windows 10 passes, and anything else fails with 0x9b3. Without
        /// it, Windows 8, 8.1 and 10 pass, and anything else fails with 0x9a9.
        /// </summary>
        public static MigrationResponse CheckOperatingSystem(bool useAllowRules, OsInfo osInfo)
        {
            logger.Info(logType, "Precheck : Preparing OS info");
            MigrationResponse p = DefaultHolder12.Call();
            SharedHolder072.Invoke(p, new MigrationResponseHolder());
            // A null osInfo is matched as StringHolder.Text, so it takes the failing branch of
            // whichever rule set applies.
            string x = osInfo != null ? SharedInstanceHolder24.Call(osInfo) : StringHolder.Text;
            if (useAllowRules)
            {
                if (RowMapper.Invoke(x, "Windows 10"))
                {
                    MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                    MessageRecord ocm = new MessageRecord();
                    Holder027.Invoke(ocm, true);
                    MessageTextHolder.Invoke(ocm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.OsWindows10)));
                    TopologyMap.Invoke(pm, ocm);
                }
                else
                {
                    MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                    MessageRecord ocm = new MessageRecord();
                    Holder027.Invoke(ocm, false);
                    MessageTextHolder.Invoke(ocm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.RequiresWindows10)));
                    SingletonHolder106.Invoke(ocm, 0x9b3);
                    TopologyMap.Invoke(pm, ocm);
                }
            }
            else if (!(RowMapper.Invoke(x, "Windows 10") || RowMapper.Invoke(x, "Windows 8") || RowMapper.Invoke(x, "Windows 8.1")))
            {
                MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                MessageRecord ocm = new MessageRecord();
                Holder027.Invoke(ocm, false);
                MessageTextHolder.Invoke(ocm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.OsBelowVersion8)));
                SingletonHolder106.Invoke(ocm, 0x9a9);
                TopologyMap.Invoke(pm, ocm);
            }
            else if (RowMapper.Invoke(x, "Windows 10"))
            {
                MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                MessageRecord ocm = new MessageRecord();
                Holder027.Invoke(ocm, true);
                MessageTextHolder.Invoke(ocm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.OsWindows10)));
                TopologyMap.Invoke(pm, ocm);
            }
            else if (RowMapper.Invoke(x, "Windows 8.1"))
            {
                MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                MessageRecord ocm = new MessageRecord();
                Holder027.Invoke(ocm, true);
                MessageTextHolder.Invoke(ocm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.OsWindows81)));
                TopologyMap.Invoke(pm, ocm);
            }
            else if (RowMapper.Invoke(x, "Windows 8"))
            {
                MigrationResponseHolder pm = SentinelHolder056.Invoke(p);
                MessageRecord ocm = new MessageRecord();
                Holder027.Invoke(ocm, true);
                MessageTextHolder.Invoke(ocm, Holder0362.Invoke(NameResolver.Invoke(SystemCheckMessages.Messages, ErrorCode.OsWindows8)));
                TopologyMap.Invoke(pm, ocm);
            }
            logger.InfoFormat(logType, "Precheck : OS message formed, OS Found: <#{0}#>", NetworkInterfaceInfo.Invoke(Holder021.Invoke(SentinelHolder056.Invoke(p))));
            // The supported or unsupported status follows the pass flag set on the OS message
            // above.
            StatusReporter.Report((ServiceHolder15.Invoke(Holder021.Invoke(SentinelHolder056.Invoke(p))) ? MigrationStatusCodes.CommonMigrationStatus.SupportedWindowsOs : MigrationStatusCodes.CommonMigrationStatus.UnsupportedWindowsOs).ToString());
            return p;
        }
    }
}
