/*
 * Plain data holders: UserSettings gives a group of settings a name and carries a list of
 * DesktopSettings, each a flat set of integer and string values, and both classes are marked as
 * excluded from code coverage.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class UserSettings
    {
        public string SettingsName { get; set; }

        /// <summary>
        /// Left null until a caller assigns it, since nothing here creates the list.
        /// </summary>
        public List<DesktopSettings> SettingsInfo { get; set; }
    }

    [ExcludeFromCodeCoverage]
    public sealed class DesktopSettings
    {
        public int Swap { get; set; }
        public int Speed { get; set; }
        public int Delay { get; set; }
        public int HighContrast { get; set; }
        public int ToggleKeys { get; set; }
        public int StickyKeys { get; set; }
        public string WallpaperImage { get; set; }

        public string WallpaperStyle { get; set; }
        public string TileWallpaper { get; set; }
        public int BackgroundType { get; set; }

        public string BackgroundColor { get; set; }
    }
}
