namespace Shared
{
    /// <summary>
    /// Config section chosen by AppSettingsManager: Disabled is the plain appSettings section,
    /// Enabled the protected encryptedAppSettings section.
    /// </summary>
    public enum Toggle
    {
        Disabled = 0,
        Enabled = 1,
    }
}
