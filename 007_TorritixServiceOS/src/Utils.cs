/*
 * Reports whether the running OS can host ServiceOS: it must be Win32NT with a major version of 10
 * or higher.
 */
using System;

namespace Torritix.ServiceOS
{
    public static class Utils
    {
        public static bool IsServiceOSSupported()
        {
            OperatingSystem operatingSystem = Environment.OSVersion;
            Version operatingSystemVersion = operatingSystem.Version;

            // A Unix platform fails whatever its version, and so does NT 6.x.
            if (operatingSystem.Platform != PlatformID.Win32NT || operatingSystemVersion.Major < 10)
                return false;

            return true;
        }
    }
}
