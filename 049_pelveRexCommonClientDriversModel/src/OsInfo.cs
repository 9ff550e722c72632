/*
 * Serializable operating system description: code, name, architecture, locale, four integer
 * version parts and an info file name.
 */
using System;

namespace pelveRex.Common.Client.Drivers.Models
{
    [Serializable()]
    public class OsInfo
    {
        public string Code;

        public string Name;

        public string Architecture;

        public string Locale;

        public int MajorVersion;

        public int MinorVersion;

        public int MajorRevision;

        public int MinorRevision;

        public string OSInfoFileName;
    }
}
