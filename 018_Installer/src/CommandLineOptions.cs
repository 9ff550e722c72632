/*
 * Defines the options the CommandLine parser fills in at startup. App reads the resulting object
 * to choose uninstall, patch or install, where to install, whether to show UI, and the language
 * and telemetry settings. Options with the INTERNAL_ prefix are boolean switches; the rest take
 * values.
 */
using CommandLine;
using CommandLine.Text;

namespace Installer
{
    internal class CommandLineOptions
    {
        /// <summary>
        /// Passed straight through to Extract.ExtractAndRunActions on the silent path.
        /// </summary>
        [Option("INTERNAL_SkipMultipleInstancesCheck")]
        public bool SkipMultipleInstancesCheck { get; set; }

        [Option("INTERNAL_InvokedByCombinedInstaller")]
        public bool InvokedByCombinedInstaller { get; set; }

        [Option("INTERNAL_InvokedByUpdater")]
        public bool InvokedByUpdater { get; set; }

        [Option("INTERNAL_UninstallFromMsm")]
        public bool LaunchUninstaller { get; set; }

        /// <summary>
        /// With InstallByMsi, this triggers the executable backup, uninstaller wait and restore in
        /// App, unless a nested invocation flag is also set.
        /// </summary>
        [Option("INTERNAL_InstallFromMsm")]
        public bool InstallByMsm { get; set; }

        [Option("INTERNAL_PatchFromMsm")]
        public bool PatchByMsm { get; set; }

        [Option("INTERNAL_InstallFromMsi")]
        public bool InstallByMsi { get; set; }

        [Option("installDirectory", HelpText = "Overrides the default location of where the installer will extract the product.")]
        public string InstallDirectory { get; set; }

        /// <summary>
        /// Reads and writes InstallDirectory, so --installBaseDirectory and --installDirectory both
        /// set one and the same value.
        /// </summary>
        [Option("installBaseDirectory", HelpText = "Overrides the default location of where the installer will extract the product.")]
        public string InstallBaseDirectory
        {
            get
            {
                return this.InstallDirectory;
            }
            set
            {
                this.InstallDirectory = value;
            }
        }

        /// <summary>
        /// App also treats /noui anywhere on the command line as silent.
        /// </summary>
        [Option("silent", DefaultValue = false, HelpText = "Silent install will not show any UI while running")]
        public bool Silent { get; set; }

        [Option("variant", HelpText = "The variant to be installed (e.g. dsc, aa, corsair, etc.)")]
        public string Variant { get; set; }

        [Option("lang", HelpText = "Overrides the detected language for the UI (e.g. en, ja, es, etc.)")]
        public string Lang { get; set; }

        [Option("factory", HelpText = "Specifies if this is a factory installation or not.  This may be variant-specific, as Torritix passes in '1' or '0' for this.")]
        public string Factory { get; set; }

        /// <summary>
        /// Kept as strings so App can ignore values that Boolean.TryParse rejects; the default
        /// "true" leaves the feature enabled.
        /// </summary>
        [Option("upload", DefaultValue = "true", HelpText = "Specifies whether or not data uploads should be enabled in the installed product.  This can be overridden by Torritix's UI after installation.")]
        public string UploadsAllowed { get; set; }

        [Option("download", DefaultValue = "true", HelpText = "Specifies whether or not download of addons and updates should be enabled in the installed product.  This can be overridden by Torritix's UI after installation.")]
        public string DownloadsAllowed { get; set; }

        /// <summary>
        /// Builds the automatically-generated usage text shown for the help option.
        /// </summary>
        [HelpOption]
        public string GetUsage()
        {
            return HelpText.AutoBuild(this,
              (HelpText current) => HelpText.DefaultParsingErrorsHandler(this, current));
        }
    }
}
