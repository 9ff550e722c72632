/*
 * Returns fixed folders under the machine-wide application data folder, creating each one first if
 * it is absent, so a returned path names an existing directory.
 */
using System;
using System.IO;

namespace Migration
{
    public static class FolderPaths
    {
        public static string GetSupportAssistFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "SupportAssist", "Client", "CDM");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }

        /// <summary>
        /// This is the same check-then-create step as the method above. CreateDirectory also
        /// creates any missing parent folders.
        /// </summary>
        public static string GetDdaFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DDA");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return folder;
        }
    }
}
