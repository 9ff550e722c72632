namespace Shared
{
    /// <summary>
    /// Base of the settings-file crypto (SettingsEncryptor).
    /// </summary>
    public abstract class SettingsCryptoBase
    {
    }
}
