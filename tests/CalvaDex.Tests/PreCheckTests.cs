using System;
using System.Collections.Generic;
using System.IO;
using App.DataTransfer;
using App.Markers;
using Migration;
using MimeLio.PreCheck.Out;
using Xunit;

namespace CalvaDex.Tests
{
    /// <summary>
    /// The pre-checks of this machine: the shell commands answered by the stand-in runner
    /// (stubs/PreCheckShell), the OS from the registry / OS version, the locale from the culture.
    /// </summary>
    public sealed class PreCheckTests
    {
        public PreCheckTests()
        {
            Loggers.Ensure();
            Database.Ensure();
            // Windows names the user's home folder in HOMEDRIVE + HOMEPATH; its profile has an AppData folder.
            string home = Path.Combine(Path.GetTempPath(), "CalvaDexHome-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "AppData"));
            Environment.SetEnvironmentVariable("HOMEDRIVE", string.Empty);
            Environment.SetEnvironmentVariable("HOMEPATH", home);
            MigrationStatusHelper.AddMigrationStatus("NewPC", Guid.NewGuid().ToString());
        }

        [Fact]
        public void PreCheckFillsEveryPartFromThisMachine()
        {
            MigrationResponse response = new PreCheckService().RunAllPreChecks(false);

            var info = response.Precheck;
            Assert.NotNull(info.Battery);
            Assert.NotNull(info.Network);
            Assert.NotNull(info.LoggedInUserInfo);
            Assert.NotNull(info.Applications);
            Assert.NotNull(info.Locale);
            // AutomaticallyAddFirewallRule (default true): the firewall part is the allowing rule the pre-check adds.
            Assert.True(info.Firewall.Success, info.Firewall.ToString());
            // This machine is not Windows 8 or later: the OS check fails and with it the pre-check.
            Assert.False(info.OS.Success);
            Assert.Equal(0x9a9, info.OS.FailureCode);
            Assert.False(response.PreCheckSuccess);
        }

        [Fact]
        public void RunningApplicationsAreListedByTheirApplicationNames()
        {
            ApplicationListResult result = new PreCheckService().CheckRunningApplications(new RunningProcesses("chrome"));

            Assert.False(result.Success);
            Assert.Equal(new[] { "Google Chrome" }, result.ApplicationsList);
        }

        [Fact]
        public void WithoutAProcessServiceNoRunningApplicationIsFound()
        {
            ApplicationListResult result = new PreCheckService().CheckRunningApplications(null);

            Assert.True(result.Success);
            Assert.Empty(result.ApplicationsList);
        }

        /// <summary>Shell output stands empty; the one process found is the given one.</summary>
        private sealed class RunningProcesses : IPreCheckService
        {
            private readonly string name;

            public RunningProcesses(string name) => this.name = name;

            public List<ProcessInfo> QueryRecords(int count, bool flag, string filter, AdminStatus status, IProcessWatcher watcher)
                => new List<ProcessInfo> { new ProcessInfo { ProcessName = name } };

            public string ResolveAlias(string name, string defaultValue) => string.Empty;

            public bool IsEligible(string id) => throw new NotImplementedException();
            public bool EvaluateChain(bool value, IPreCheckService service) => throw new NotImplementedException();
            public AdminStatus CreateCheckResult(IPreCheckService service) => throw new NotImplementedException();
            public bool HasPendingMigration(string key) => throw new NotImplementedException();
            public bool IsReady() => throw new NotImplementedException();
            public List<string> GetPreCheckMessages(IProcessWatcher watcher, IPreCheckService service, bool includeAll = true) => throw new NotImplementedException();
            public OsInfo GetStatusSummary() => throw new NotImplementedException();
            public bool ConfirmPcChange(bool confirmed) => throw new NotImplementedException();
            public MigrationResponse RunPreCheck(bool force) => throw new NotImplementedException();
        }

        [Fact]
        public void UnsupportedLocaleFails()
        {
            Assert.True(PreCheckService.CheckLocale("en-US").Precheck.Locale.Success);

            var locale = PreCheckService.CheckLocale("fr-FR").Precheck.Locale;

            Assert.False(locale.Success);
            Assert.Equal(2480, locale.FailureCode);
        }

        [Fact]
        public void LoggedInUsersMustBeAtLeastEightyPerCentSimilar()
        {
            Assert.True(CompatibilityMigrator.Instance.CheckProfileStatus("john.smith", "john.smith2"));
            Assert.False(CompatibilityMigrator.Instance.CheckProfileStatus("alice", "robert"));
        }

        [Fact]
        public void OldPcWithAnotherLocaleIsNotCompatible()
        {
            var result = CompatibilityMigrator.Instance.CheckLocaleCompatibility("xx-XX");

            Assert.False(result.LocaleCompatibilityStatus);
            Assert.Equal(2486, result.FailureCode);
        }
    }
}
