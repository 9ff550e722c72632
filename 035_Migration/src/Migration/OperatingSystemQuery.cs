namespace Migration
{
    using System.Collections.ObjectModel;
    using System.Globalization;

    /// <summary>
    /// Answers the OS queries the locale check asks of PowerShell (not available here) from the OS's
    /// own culture: Get-WinSystemLocale = the culture this process runs under.
    /// </summary>
    public sealed class OperatingSystemQuery : PowershellAction
    {
        public override Collection<PowershellResult> SafeInvokeReturningObjectCollection(string command)
        {
            var results = new Collection<PowershellResult>();
            if (command == "Get-WinSystemLocale")
            {
                results.Add(new PowershellResult(CultureInfo.CurrentCulture.Name));
            }

            return results;
        }
    }
}
