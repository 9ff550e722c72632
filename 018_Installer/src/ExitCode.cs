namespace Installer
{
    /// <summary>
    /// Process exit codes of the installer; Success is 0, as the MSM and calling installers expect.
    /// </summary>
    public enum ExitCode
    {
        Success = 0,
        GeneralFailure = 1,
        InstallerAlreadyRunning = 2
    }
}
