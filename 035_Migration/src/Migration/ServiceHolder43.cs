/*
 * Holds one static RegistryKey field shared across the assembly, null until assigned.
 */
using Microsoft.Win32;

namespace Migration
{
    internal sealed class ServiceHolder43
    {
        internal static RegistryKey SettingsRoot;
    }
}
