namespace Torritix.Obviria.Storage
{
    /// <summary>
    /// Registry value kinds as the registry storage hands them to a registry service.
    /// </summary>
    public enum LocalRegistryValueKind
    {
        Unknown = 0,
        String = 1,
        ExpandString = 2,
        Binary = 3,
        DWord = 4,
        MultiString = 7,
        QWord = 11
    }

    /// <summary>
    /// A registry service; a composite path is "HIVE\Key\...\ValueName".
    /// </summary>
    public interface IRegistry
    {
        object GetValue(string compositePath, object defaultValue);

        void SetValue(string compositePath, object value, LocalRegistryValueKind valueKind);

        void DeleteValue(string compositePath);
    }
}
