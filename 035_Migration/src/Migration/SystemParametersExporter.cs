/*
 * Reads a Windows user's mouse, cursor, wallpaper, keyboard, high contrast, toggle key, sticky key
 * and filter key settings through SystemParametersInfo, the user's hive under HKEY_USERS and a few
 * profile folders, and writes each category to SPI.json in an export folder. A second group of
 * public methods takes those values back and applies them to the account running the process. Each
 * export method rebuilds the shared settings dictionary and overwrites SPI.json in the folder it
 * is given, so two categories exported to one folder leave only the later one. Export and import
 * agree on dictionary keys, on copied file names such as CachedFile.JPG and CDMCustom.theme, and
 * on the string "-1" as a marker for a value that could not be read.
 */
using System.Security.Principal;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Migration
{
    /// <summary>
    /// Exports and applies the user's system parameter settings.
    /// </summary>
    public sealed class SystemParametersExporter : IValidator
    {
        /// <summary>
        /// SystemParametersInfo action codes, fWinIni flags and one GetSystemMetrics index.
        /// SpifUpdateIniFile (1) and SpifSendChange (2) add up to the literal 3 that every set call
        /// except the cursor reload passes, so the change is saved to the user profile and
        /// broadcast to running windows. Get and set codes for one setting are separate constants,
        /// so adding a setting needs both.
        /// </summary>
        private const int SpifSendChange = 2;
        private const uint SpiSetDeskWallpaper = 20u;
        private const int SpiSetKeyboardSpeed = 11;
        private const int SpiSetKeyboardDelay = 23;
        private const int SpiSetHighContrast = 67;
        private const int SpiSetToggleKeys = 53;
        private const int SpiSetStickyKeys = 59;
        private const int SpiGetMouseSpeed = 112;
        private const uint SpiGetDeskWallpaper = 115u;
        private const uint SpiGetKeyboardDelay = 22u;
        private const uint SpiGetKeyboardSpeed = 10u;
        private const int SpiGetHighContrast = 66;
        private const uint SpiGetToggleKeys = 52u;
        private const uint SpiGetStickyKeys = 58u;
        private const int SpiSetMouseSpeed = 113;
        private const int SpiSetMouseButtonSwap = 33;
        private const int SpiSetCursors = 87;
        private const int SpiGetMouseVanish = 4128;
        private const int SpiSetMouseVanish = 4129;
        private const int SpiGetSnapToDefButton = 95;
        private const int SpiSetSnapToDefButton = 96;
        private const int SmSwapButton = 23;
        private const int SpiGetMouse = 3;
        private const int SpiSetMouse = 4;

        /// <summary>
        /// Static targets that the get calls in IsSameValue and IsKnownName fill by ref. Every
        /// instance shares them, so a value is only meaningful right after the call that filled it;
        /// two exports running at once on different instances write into the same fields.
        /// </summary>
        private static uint keyboardDelay;
        private static uint keyboardSpeed;
        private static uint mouseSpeed;
        private static uint mouseTrails;
        private static uint wheelScrollLines;
        private static uint wheelScrollChars;
        private static bool mouseVanish;
        private static bool snapToDefaultButton;
        private static bool cursorShadow;
        private static uint caretWidth;
        private static bool mouseClickLock;
        private static uint mouseClickLockTime;
        private static bool mouseSonar;

        /// <summary>
        /// Length of the null-filled string handed to the wallpaper get call in ContainsPair; the
        /// API writes the path into that buffer and the text is cut at the first remaining null
        /// character.
        /// </summary>
        private const int MaxPath = 260;
        private const uint SpiGetMouseWheelRouting = 8220u;
        private const uint SpiSetMouseWheelRouting = 8221u;
        private const uint SpiGetWheelScrollLines = 104u;
        private const uint SpiSetWheelScrollLines = 105u;
        private const uint SpiGetWheelScrollChars = 108u;
        private const uint SpiSetWheelScrollChars = 109u;
        private const uint SpiGetMouseTrails = 94u;
        private const uint SpiSetMouseTrails = 93u;
        private const uint SpiGetFilterKeys = 50u;
        private const uint SpiSetFilterKeys = 51u;
        private const uint SpifUpdateIniFile = 1u;
        private const uint SpiGetCursorShadow = 4122u;
        private const uint SpiSetCursorShadow = 4123u;
        private const uint SpiGetCaretWidth = 8198u;
        private const uint SpiSetCaretWidth = 8199u;
        private const uint SpiGetMouseClickLock = 4126u;
        private const uint SpiSetMouseClickLock = 4127u;
        private const uint SpiGetMouseClickLockTime = 8200u;
        private const uint SpiSetMouseClickLockTime = 8201u;
        private const uint SpiGetMouseSonar = 4124u;
        private const uint SpiSetMouseSonar = 4125u;

        /// <summary>
        /// Creates export and theme subfolders; the value returned by CreateFolder is used as the
        /// folder path when building a target file path.
        /// </summary>
        private readonly PathBuilder pathBuilder = new PathBuilder();

        /// <summary>
        /// Runs the themecpl.dll command in HasEntry; a return code of zero is logged as success
        /// and any other value as a Code2447 error.
        /// </summary>
        private ICommandRunner commandRunner = new CommandProcessor();

        /// <summary>
        /// Holds one category at a time: each export method clears or replaces it before
        /// serializing it to SPI.json. The apply methods never read it and take their own
        /// dictionaries or arguments instead.
        /// </summary>
        private Dictionary<object, object> settings = new Dictionary<object, object>();

        /// <summary>
        /// All registry reads and writes go through this interface, so tests can hand in their own
        /// implementation through the second constructor.
        /// </summary>
        private IRegistryAccess registryAccess = new RegistryFileManager();

        public SystemParametersExporter()
        {
            // Assigns the same concrete types the field initializers already create, so a default
            // instance reads the real registry and runs real commands.
            commandRunner = new CommandProcessor();
            registryAccess = new RegistryFileManager();
        }

        public SystemParametersExporter(ICommandRunner commandRunner, IRegistryAccess registryAccess)
        {
            // Stores both collaborators as given; nothing here checks them, so a null only
            // surfaces when a method first uses it.
            this.commandRunner = commandRunner;
            this.registryAccess = registryAccess;
        }

        /// <summary>
        /// One logger and one source type shared by every instance; every message below is tagged
        /// with this class's type.
        /// </summary>
        private static readonly ILogger logger = LogManager.Instance.GetLogger(null);

        private static readonly Type logSourceType = typeof(SystemParametersExporter);

        /// <summary>
        /// Filled by the SPI_GETMOUSE call with three ints, exported as MouseThreshold1,
        /// MouseThreshold2 and MouseSpeed in array order; IsEmptyMap rebuilds an array in the same
        /// order from those keys.
        /// </summary>
        private static int[] mouseParameters = new int[3];

        private static uint mouseWheelRouting = 99u;

        /// <summary>
        /// Exports the mouse and cursor settings of the user.
        /// </summary>
        public bool IsSameValue(string exportFolder, string userSid)
        {
            if (string.IsNullOrEmpty(exportFolder))
            {
                // ArgumentNullException is thrown for an empty string as well as for null, because
                // the check uses IsNullOrEmpty.
                throw new ArgumentNullException("exportFolder");
            }

            if (string.IsNullOrEmpty(userSid))
            {
                throw new ArgumentNullException("userSid");
            }

            logger.DebugFormat(logSourceType, "Start Implementation: GetMouseSystemParametersInfo(exportFolder=<{0}>", exportFolder);
            // Stays false unless the whole try block completes, including the write of SPI.json.
            bool result = false;
            try
            {
                RegistryKey users = Registry.Users;
                // GetSystemMetrics with the swap-button index gives nonzero when the primary and
                // secondary buttons are swapped. The int is stored as is under Swap, and
                // IsEmptyMap reads it with Convert.ToBoolean, so any nonzero value applies as
                // swapped.
                int swapButton = UserNativeMethods.GetSystemMetrics(SmSwapButton);
                // Each get call writes its result into a static field by ref. The Boolean each
                // call returns is not checked, so the dictionary below takes the field contents as
                // they stand after the calls.
                UserNativeMethods.SystemParametersInfo(SpiGetMouseSpeed, 0u, ref mouseSpeed, 0u);
                UserNativeMethods.SystemParametersInfo(SpiGetMouseTrails, 0u, ref mouseTrails, 0u);
                UserNativeMethods.SystemParametersInfo(SpiGetWheelScrollLines, 0u, ref wheelScrollLines, 0u);
                UserNativeMethods.SystemParametersInfo(SpiGetWheelScrollChars, 0u, ref wheelScrollChars, 0u);
                UserNativeMethods.SystemParametersInfo(SpiGetCursorShadow, 0u, ref cursorShadow, 0u);
                UserNativeMethods.SystemParametersInfo(SpiGetMouseVanish, 0u, ref mouseVanish, 0u);
                UserNativeMethods.SystemParametersInfo(SpiGetSnapToDefButton, 0u, ref snapToDefaultButton, 2u);
                UserNativeMethods.SystemParametersInfo(SpiGetCaretWidth, 0u, ref caretWidth, 1u);
                UserNativeMethods.SystemParametersInfo(SpiGetMouseClickLock, 0u, ref mouseClickLock, 1u);
                UserNativeMethods.SystemParametersInfo(SpiGetMouseClickLockTime, 0u, ref mouseClickLockTime, 2u);
                UserNativeMethods.SystemParametersInfo(SpiGetMouseSonar, 0u, ref mouseSonar, 2u);
                UserNativeMethods.SystemParametersInfo(SpiGetMouse, 0u, mouseParameters, 2u);
                UserNativeMethods.SystemParametersInfo(SpiGetMouseWheelRouting, 0u, ref mouseWheelRouting, 2u);

                // These keys are the exact names IsEmptyMap looks up and removes one by one.
                // Renaming a key on one side only makes the import indexer throw
                // KeyNotFoundException, which that method catches and turns into false.
                this.settings = new Dictionary<object, object>
                {
                    { "WheelScrollChars", wheelScrollChars },
                    { "MouseTrails", mouseTrails },
                    { "WheelScrollLines", wheelScrollLines },
                    { "PointerSpeed", mouseSpeed },
                    { "Swap", swapButton },
                    { "Shadow", cursorShadow },
                    { "HidePointer", mouseVanish },
                    { "SnapDefButton", snapToDefaultButton },
                    { "MouseClickLock", mouseClickLock },
                    { "ClickLockTime", mouseClickLockTime },
                    { "MouseLocation", mouseSonar },
                    { "MouseThickness", caretWidth },
                    { "MouseThreshold1", mouseParameters[0] },
                    { "MouseThreshold2", mouseParameters[1] },
                    { "MouseSpeed", mouseParameters[2] },
                    { "MouseWheelRouting", mouseWheelRouting }
                };

                // Reads the double-click speed from the user's Mouse key rather than through
                // SystemParametersInfo; 550 is passed to GetRegValue along with the value name.
                RegistryKey mouseKey = registryAccess.OpenKey(users, Path.Combine(userSid, "Control Panel\\Mouse"), false);
                if (mouseKey != null)
                {
                    object clickSpeed = registryAccess.GetRegValue(mouseKey, "DoubleClickSpeed", 550);
                    settings["DoubleClickSpeed"] = clickSpeed;
                }
                else
                {
                    // The text "-1" marks an unreadable key; IsEmptyMap compares the ToString of
                    // this entry with "-1" and then leaves DoubleClickSpeed on the target machine
                    // untouched.
                    settings["DoubleClickSpeed"] = "-1";
                    logger.WarnFormat(logSourceType, "Couldn't fetch ClickSpeed");
                }

                // The Cursors key's default value, read with a null name, is the cursor scheme and
                // is exported as MouseCursor. When the key cannot be opened MouseCursor becomes
                // "-1", and no per-cursor entries or CursorFiles folder are produced.
                RegistryKey cursorsKey = registryAccess.OpenKey(users, Path.Combine(userSid, "Control Panel\\Cursors"), false);
                if (cursorsKey != null)
                {
                    object cursorScheme = registryAccess.GetRegValue(cursorsKey, null);
                    settings["MouseCursor"] = cursorScheme;
                    logger.DebugFormat(logSourceType, "Exporting additional cursor files if exist started.");
                    // Every value of the Cursors key is scanned. Only values whose data contains
                    // \Microsoft\Windows\Cursors, the same folder IsEmptyMap builds under
                    // LocalApplicationData, have their file copied and get an entry in settings
                    // under their own value name. Those extra entries are what IsEmptyMap later
                    // finds left over after removing its fixed keys.
                    string[] valueNames = cursorsKey.GetValueNames();
                    // CreateDirectory does nothing when CursorFiles already exists, so repeated
                    // exports to one folder do not fail here.
                    Directory.CreateDirectory(exportFolder + "\\CursorFiles");
                    foreach (string valueName in valueNames)
                    {
                        string cursorPath = registryAccess.GetRegValue(cursorsKey, valueName)?.ToString();
                        if (cursorPath.Contains("\\Microsoft\\Windows\\Cursors"))
                        {
                            string sourcePath = cursorPath;
                            string targetFolder = Path.Combine(exportFolder + "\\CursorFiles");
                            // The file name is the text after the last backslash:
                            // ...\Microsoft\Windows\Cursors\arrow_l.cur gives arrow_l.cur, which
                            // is copied to exportFolder\CursorFiles\arrow_l.cur.
                            string fileName = sourcePath.Split('\\').Last();
                            string targetPath = Path.Combine(targetFolder, fileName);
                            // File.Copy is called without overwrite, so if CursorFiles already
                            // holds a file of that name the copy throws, the catch below logs
                            // Code2406 and the method returns false.
                            if (File.Exists(sourcePath))
                            {
                                File.Copy(sourcePath, targetPath);
                            }

                            // The entry is recorded whether or not the file was copied; its value
                            // is the full source path, of which IsEmptyMap keeps only the file
                            // name.
                            settings.Add(valueName, cursorPath);
                        }
                    }

                    logger.DebugFormat(logSourceType, "Exporting additional cursor files if exist completed.");
                }
                else
                {
                    settings["MouseCursor"] = "-1";
                    logger.WarnFormat(logSourceType, "Coudn't fetch Cursors");
                }

                // SPI.json is written only after every read succeeded, so a failure earlier leaves
                // no SPI.json from this call, although CursorFiles and some copied files may
                // already exist.
                string json = JsonConvert.SerializeObject(settings);
                File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                logger.DebugFormat(logSourceType, "The mouse setting has been retrieved");
                logger.DebugFormat(logSourceType, "End Implementation: GetMouseSystemParametersInfo(exportFolder)");
                result = true;
            }
            catch (Exception ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2406], ex);
            }

            return result;
        }

        /// <summary>
        /// Exports the wallpaper settings of the user.
        /// </summary>
        public bool ContainsPair(string exportFolder, string userSid)
        {
            // Branches on the BackgroundType value under the user's Explorer Wallpapers key. For 0
            // or 2 it finds an image file, records the Desktop style values and copies the image;
            // for 1 it records the Colors background and copies the newest cached image; without
            // the key it records BackgroundType -1. Each branch writes SPI.json itself. Any other
            // BackgroundType value writes nothing and returns false, and exceptions are logged
            // under Code2414 and return the result as it stood.
            if (string.IsNullOrEmpty(exportFolder))
            {
                throw new ArgumentNullException("exportFolder");
            }

            if (string.IsNullOrEmpty(userSid))
            {
                throw new ArgumentNullException("userSid");
            }

            logger.DebugFormat(logSourceType, "Start Implementation: GetWallpaperSystemParametersInfo(exportFolder)");
            bool result = false;
            try
            {
                RegistryKey users = Registry.Users;
                RegistryKey wallpapersKey = registryAccess.OpenKey(users, Path.Combine(userSid, "Software\\Microsoft\\Windows\\CurrentVersion\\Explorer\\Wallpapers"), false);
                if (wallpapersKey != null)
                {
                    // The registry value is converted with the invariant culture, so a value
                    // stored as a number or as numeric text both yield the same int.
                    int backgroundType = Convert.ToInt32(registryAccess.GetRegValue(wallpapersKey, "BackgroundType"), CultureInfo.InvariantCulture);
                    string wallpaperPath = "";
                    // Both fallbacks live under the roaming ApplicationData folder:
                    // TranscodedWallpaper is one file, CachedFiles a folder whose newest file by
                    // LastWriteTime stands in for the current image.
                    string transcodedWallpaper = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Windows\\Themes\\TranscodedWallpaper";
                    string cachedFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Windows\\Themes\\CachedFiles";
                    if (backgroundType == 0 || backgroundType == 2)
                    {
                        // The get call is handed this 260-character null string and its length,
                        // and the path it writes ends where the first null remains. For
                        // C:\Pics\a.jpg the first null sits at index 13, so Substring keeps
                        // exactly those 13 characters.
                        wallpaperPath = new string('\0', MaxPath);
                        bool fetched = UserNativeMethods.SystemParametersInfo(SpiGetDeskWallpaper, wallpaperPath.Length, wallpaperPath, SpifUpdateIniFile);
                        wallpaperPath = wallpaperPath.Substring(0, wallpaperPath.IndexOf('\0'));
                        // When the call fails or the path names no file, the newest file in
                        // CachedFiles is tried, then TranscodedWallpaper. result becomes true only
                        // if the chosen fallback file exists; a path that came back from the call
                        // and exists on disk is used as it is.
                        if (!fetched || !File.Exists(wallpaperPath))
                        {
                            if (Directory.Exists(cachedFilesFolder))
                            {
                                FileInfo[] cachedFiles = new DirectoryInfo(cachedFilesFolder).GetFiles();
                                if (cachedFiles.Any())
                                {
                                    // FileInfo.ToString is combined with the folder through
                                    // Path.Combine, which returns its second argument unchanged
                                    // when that is already rooted, so the result is a full path
                                    // whether ToString yields a bare name or a full one.
                                    wallpaperPath = cachedFiles.OrderByDescending(file => file.LastWriteTime).First().ToString();
                                    string cachedFile = Path.Combine(cachedFilesFolder, wallpaperPath);
                                    if (File.Exists(cachedFile))
                                    {
                                        wallpaperPath = cachedFile;
                                    }
                                    else
                                    {
                                        wallpaperPath = transcodedWallpaper;
                                    }
                                }
                                else
                                {
                                    wallpaperPath = transcodedWallpaper;
                                }
                            }
                            else
                            {
                                wallpaperPath = transcodedWallpaper;
                            }

                            if (File.Exists(wallpaperPath))
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            result = true;
                        }

                        // WallpaperStyle and TileWallpaper are read from Control Panel\Desktop
                        // only when an image file was found. They are stored as the objects the
                        // registry returns, so their JSON form follows the registry value type.
                        if (result)
                        {
                            RegistryKey desktopKey = registryAccess.OpenKey(Registry.Users, Path.Combine(userSid, "Control Panel\\Desktop"), false);
                            dynamic wallpaperStyle = registryAccess.GetRegValue(desktopKey, "WallpaperStyle");
                            dynamic tileWallpaper = registryAccess.GetRegValue(desktopKey, "TileWallpaper");
                            if (!string.IsNullOrEmpty(wallpaperPath))
                            {
                                logger.InfoFormat(logSourceType, "The wallpaper path is <{0}>", wallpaperPath);
                                this.settings = new Dictionary<object, object>
                                {
                                    { "WallpaperImage", wallpaperPath },
                                    { "WallpaperStyle", wallpaperStyle },
                                    { "TileWallpaper", tileWallpaper },
                                    { "BackgroundType", backgroundType }
                                };
                                // This SPI.json replaces any file of that name in exportFolder,
                                // including one written by another export method.
                                string json = JsonConvert.SerializeObject(settings);
                                File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                                // The same image is copied under two names, CDMWallpaper.jpeg and
                                // CachedFile.JPG, whatever its real format; IsSameAddress reads
                                // CachedFile.JPG back. Both copies overwrite earlier ones.
                                if (File.Exists(wallpaperPath))
                                {
                                    File.Copy(wallpaperPath, Path.Combine(exportFolder, "CDMWallpaper.jpeg"), true);
                                    File.Copy(wallpaperPath, Path.Combine(exportFolder, "CachedFile.JPG"), true);
                                }

                                // TranscodedWallpaper is copied whenever it exists, even when a
                                // different file was chosen as the wallpaper above.
                                if (File.Exists(transcodedWallpaper))
                                {
                                    File.Copy(transcodedWallpaper, Path.Combine(exportFolder, "TranscodedWallpaper"), true);
                                }
                            }
                            else
                            {
                                this.settings = new Dictionary<object, object>
                                {
                                    { "BackgroundType", backgroundType }
                                };
                                string json = JsonConvert.SerializeObject(settings);
                                File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                                logger.ErrorFormat(logSourceType, "Couldn't find the wallpaper path");
                            }

                            logger.Info(logSourceType, "The wallpaper has been exported");
                        }
                        else
                        {
                            // No image file was found, so only BackgroundType is recorded; the
                            // import side still learns the background mode, and false is returned
                            // at once.
                            this.settings = new Dictionary<object, object>
                            {
                                { "BackgroundType", backgroundType }
                            };
                            string json = JsonConvert.SerializeObject(settings);
                            File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                            return result;
                        }
                    }
                    else if (backgroundType == 1)
                    {
                        // For type 1 the user's Background value under Colors is exported as text,
                        // or "-1" when GetRegValue gives null.
                        RegistryKey colorsKey = registryAccess.OpenKey(users, Path.Combine(userSid, "Control Panel\\\\Colors"), false);
                        string backgroundColor = registryAccess.GetRegValue(colorsKey, "Background")?.ToString();
                        if (backgroundColor == null)
                        {
                            backgroundColor = "-1";
                        }

                        // The newest cached image is still copied when one exists. For an empty
                        // folder FirstOrDefault gives null, the ?? turns it into an empty name,
                        // Path.Combine then yields the folder path itself, File.Exists is false
                        // for a folder, and wallpaperPath stays empty.
                        if (Directory.Exists(cachedFilesFolder))
                        {
                            string latestFile = new DirectoryInfo(cachedFilesFolder).GetFiles().OrderByDescending(file => file.LastWriteTime).FirstOrDefault()?.ToString() ?? string.Empty;
                            string cachedFile = Path.Combine(cachedFilesFolder, latestFile);
                            if (File.Exists(cachedFile))
                            {
                                wallpaperPath = cachedFile;
                            }
                        }

                        this.settings = new Dictionary<object, object>
                        {
                            { "BackgroundType", backgroundType },
                            { "BackgroundColor", backgroundColor }
                        };
                        // File.Exists is false for the empty string, so nothing is copied when no
                        // cached image was found.
                        if (File.Exists(wallpaperPath) && wallpaperPath != null)
                        {
                            File.Copy(wallpaperPath, Path.Combine(exportFolder, "CachedFile.JPG"), true);
                        }

                        string json = JsonConvert.SerializeObject(settings);
                        File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                        // Type 1 reports true even when no cached image exists or the Background
                        // value was missing.
                        return true;
                    }
                }
                else
                {
                    // BackgroundType -1 tells the import side that the Wallpapers key could not be
                    // opened; result stays false.
                    this.settings = new Dictionary<object, object>
                    {
                        { "BackgroundType", -1 }
                    };
                    string json = JsonConvert.SerializeObject(settings);
                    File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                    logger.WarnFormat(logSourceType, "Coudn't fetch walpapers data");
                }

                logger.DebugFormat(logSourceType, "End Implementation: GetWallpaperSystemParametersInfo(exportFolder)");
            }
            catch (Exception ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2414], ex);
            }

            return result;
        }

        /// <summary>
        /// Exports the keyboard settings of the user.
        /// </summary>
        public bool IsKnownName(string exportFolder)
        {
            // Speed and Delay are added only when their get call succeeds, CursorBlinkRate always,
            // and SPI.json is written before the success check. For example, a failed delay read
            // still writes {"Speed":31,"CursorBlinkRate":530} and the method returns false.
            if (string.IsNullOrEmpty(exportFolder))
            {
                throw new ArgumentNullException("exportFolder");
            }

            logger.DebugFormat(logSourceType, "Start Implementation: GetKeyboardSystemParametersInfo(exportFolder)");
            // Starts true and is cleared only when a read fails or an exception is caught, unlike
            // the other export methods, which start false.
            bool result = true;
            bool speedFetched = false;
            try
            {
                // Cleared first so nothing from an earlier export in this instance reaches this
                // file.
                settings = new Dictionary<object, object>();
                speedFetched = UserNativeMethods.SystemParametersInfo(SpiGetKeyboardSpeed, 0u, ref keyboardSpeed, 0u);
                if (speedFetched)
                {
                    settings.Add("Speed", keyboardSpeed);
                    logger.InfoFormat(logSourceType, "The keyboard speed is {0}", keyboardSpeed);
                }

                bool delayFetched = UserNativeMethods.SystemParametersInfo(SpiGetKeyboardDelay, 0u, ref keyboardDelay, 0u);
                if (delayFetched)
                {
                    settings.Add("Delay", keyboardDelay);
                    logger.InfoFormat(logSourceType, "The keyboard delay is {0}", keyboardDelay);
                }

                // GetCaretBlinkTime gives no success flag here; its value, in milliseconds, is
                // exported as it comes and later passed to SetCaretBlinkTime by IsWithinBounds.
                uint blinkRate = UserNativeMethods.GetCaretBlinkTime();
                logger.InfoFormat(logSourceType, "The cursor blink rate is {0}", blinkRate);
                settings.Add("CursorBlinkRate", blinkRate);
                string json = JsonConvert.SerializeObject(settings);
                File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                // A missing speed or delay makes the result false and is logged under Code2407,
                // but the file already written keeps the values that were read.
                if (!delayFetched || !speedFetched)
                {
                    result = false;
                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2407]);
                }

                logger.DebugFormat(logSourceType, "End Implementation: GetKeyboardSystemParametersInfo(exportFolder)");
            }
            catch (Exception ex)
            {
                result = false;
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2407], ex);
            }

            return result;
        }

        /// <summary>
        /// Exports the high contrast settings of the user.
        /// </summary>
        public bool IsMatchingPair(string exportFolder, string userSid)
        {
            // Exports the high contrast flags from the get call and, when high contrast is on now,
            // the user's CurrentTheme path, copying a theme held in the profile's local Themes
            // folder into exportFolder\Themes. Empty arguments throw; later failures are logged
            // under Code2421. True is returned only when the flags were read and SPI.json was
            // written.
            if (string.IsNullOrEmpty(exportFolder))
            {
                throw new ArgumentNullException("exportFolder");
            }

            if (string.IsNullOrEmpty(userSid))
            {
                throw new ArgumentNullException("userSid");
            }

            logger.DebugFormat(logSourceType, "Start Implementation: GetHighContrastSystemParametersInfo(exportFolder)");
            bool result = false;
            // Read before the try block and used both to decide whether the theme is exported and
            // as the exported HighContrastMode value; the flags come separately from the get call.
            bool highContrastMode = SystemInformation.HighContrast;
            logger.DebugFormat(logSourceType, "The highcontrast mode is {0}", highContrastMode);
            try
            {
                settings = new Dictionary<object, object>();
                UserNativeMethods.HandleBlock highContrast = default(UserNativeMethods.HandleBlock);
                // The API requires the block's size field to be set before the call;
                // Marshal.SizeOf gives the unmanaged size of the struct, and the same step
                // precedes every block-based call in this class.
                highContrast.Size = (uint)Marshal.SizeOf(highContrast);
                bool fetched = UserNativeMethods.SystemParametersInfo(SpiGetHighContrast, highContrast.Size, ref highContrast, 0u);
                logger.DebugFormat(logSourceType, "The highcontrast value are fetched {0}", fetched);
                highContrast.Handle = IntPtr.Zero;
                // When high contrast is on, the dictionary is replaced by one holding only Current
                // Theme, and the two high contrast entries are added to it below. When it is off
                // there is no Current Theme entry at all.
                if (highContrastMode)
                {
                    RegistryKey themesKey = registryAccess.OpenKey(Registry.Users, Path.Combine(userSid, "Software\\Microsoft\\Windows\\CurrentVersion\\Themes"), false);
                    // The theme comes from the userSid hive, while the on or off state comes from
                    // the session running this process.
                    string currentTheme = registryAccess.GetRegValue(themesKey, "CurrentTheme")?.ToString();
                    if (currentTheme != null)
                    {
                        logger.DebugFormat(logSourceType, "The current theme is {0}", currentTheme);
                        // A theme stored in the profile's local Themes folder is copied to
                        // exportFolder\Themes\CDMCustom.theme, the file HasEntry copies back; any
                        // other theme path is exported as text only. The copy overwrites an
                        // earlier export.
                        if (currentTheme.Contains("\\AppData\\Local\\Microsoft\\Windows\\Themes"))
                        {
                            string sourceTheme = currentTheme;
                            string targetTheme = Path.Combine(pathBuilder.CreateFolder(exportFolder, "Themes"), "CDMCustom.theme");
                            File.Copy(sourceTheme, targetTheme, true);
                        }

                        this.settings = new Dictionary<object, object>
                        {
                            { "Current Theme", currentTheme }
                        };
                    }
                    else
                    {
                        logger.WarnFormat(logSourceType, "Current Theme coudn't be fetched");
                        // "-1" here makes HasEntry skip the theme step with a warning.
                        this.settings = new Dictionary<object, object>
                        {
                            { "Current Theme", "-1" }
                        };
                    }
                }

                // On a failed read SPI.json is still written, holding only Current Theme or
                // nothing, and false is returned.
                if (fetched)
                {
                    settings.Add("HighContrastMode", highContrastMode);
                    settings.Add("HighContrast", highContrast.Flags);
                    logger.InfoFormat(logSourceType, "The Highconstrast value is {0}", highContrast.Flags);
                    logger.Info(logSourceType, "High contrast setting has been retrieved");
                    result = true;
                }
                else
                {
                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2421]);
                    result = false;
                }

                string json = JsonConvert.SerializeObject(settings);
                File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                logger.DebugFormat(logSourceType, "End Implementation: GetHighContrastSystemParametersInfo(exportFolder)");
            }
            catch (Exception ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2421], ex);
            }

            return result;
        }

        /// <summary>
        /// Exports the toggle keys setting of the user.
        /// </summary>
        public bool HasValue(string exportFolder)
        {
            // Exports the toggle keys flags as ToggleKeys; IsValidPort writes the same value back.
            // SPI.json is written even when the read fails, then holding an empty object because
            // settings was cleared first, and false is returned.
            if (string.IsNullOrEmpty(exportFolder))
            {
                throw new ArgumentNullException("exportFolder");
            }

            logger.DebugFormat(logSourceType, "Start Implementation: GetToggleKeySystemParametersInfo(exportFolder)");
            bool result = false;
            try
            {
                settings = new Dictionary<object, object>();
                UserNativeMethods.ColorBlock toggleKeys = default(UserNativeMethods.ColorBlock);
                toggleKeys.Size = (uint)Marshal.SizeOf(toggleKeys);
                // Only the flags field is exported; the block's other fields are not kept.
                if (UserNativeMethods.SystemParametersInfo(SpiGetToggleKeys, toggleKeys.Size, ref toggleKeys, 0u))
                {
                    settings.Add("ToggleKeys", toggleKeys.Flags);
                    logger.InfoFormat(logSourceType, "The toggle key value is {0}", toggleKeys.Flags);
                    logger.Info(logSourceType, "The toggle key setting has been retrieved");
                    result = true;
                }
                else
                {
                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2422]);
                    result = false;
                }

                string json = JsonConvert.SerializeObject(settings);
                File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                logger.DebugFormat(logSourceType, "End Implementation: GetToggleKeySystemParametersInfo(exportFolder)");
            }
            catch (Exception ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2422], ex);
            }

            return result;
        }

        /// <summary>
        /// Exports the sticky keys setting of the user.
        /// </summary>
        public bool IsEmptyValue(string exportFolder)
        {
            // Exports the sticky keys flags as StickyKeys for IsSupportedVersion to write back. As
            // with toggle keys, a failed read still writes SPI.json with an empty object and
            // returns false.
            if (string.IsNullOrEmpty(exportFolder))
            {
                throw new ArgumentNullException("exportFolder");
            }

            logger.DebugFormat(logSourceType, "Start Implementation: GetStickyKeySystemParametersInfo(exportFolder)");
            bool result = false;
            try
            {
                settings = new Dictionary<object, object>();
                UserNativeMethods.TimeBlock stickyKeys = default(UserNativeMethods.TimeBlock);
                stickyKeys.Size = (uint)Marshal.SizeOf(stickyKeys);
                if (UserNativeMethods.SystemParametersInfo(SpiGetStickyKeys, stickyKeys.Size, ref stickyKeys, 0u))
                {
                    settings.Add("StickyKeys", stickyKeys.Flags);
                    logger.InfoFormat(logSourceType, "The Sticky key value is {0}", stickyKeys.Flags);
                    logger.Info(logSourceType, "The sticky key setting has been retrieved");
                    result = true;
                }
                else
                {
                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2423]);
                    result = false;
                }

                string json = JsonConvert.SerializeObject(settings);
                File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                logger.DebugFormat(logSourceType, "End Implementation: GetStickyKeySystemParametersInfo(exportFolder)");
            }
            catch (Exception ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2423], ex);
            }

            return result;
        }

        /// <summary>
        /// Exports the filter keys setting of the user.
        /// </summary>
        public bool IsValidKey(string exportFolder)
        {
            // Exports the filter keys block: its Flags and the four timing fields. The Left, Top,
            // Right and Bottom slots hold the wait, delay, repeat and bounce times and are stored
            // under those names; MatchesRecord puts each value back in the same slot, so the
            // mapping must stay identical on both sides.
            if (string.IsNullOrEmpty(exportFolder))
            {
                throw new ArgumentNullException("exportFolder");
            }

            logger.DebugFormat(logSourceType, "Start Implementation: GetFilterKeySystemParametersInfo(exportFolder)");
            bool result = false;
            try
            {
                UserNativeMethods.MetricsBlock filterKeys = default(UserNativeMethods.MetricsBlock);
                filterKeys.Size = (uint)Marshal.SizeOf(filterKeys);
                // Failures are logged under Code2426; SPI.json is written on both branches.
                if (UserNativeMethods.SystemParametersInfo(SpiGetFilterKeys, filterKeys.Size, ref filterKeys, 0u))
                {
                    this.settings = new Dictionary<object, object>
                    {
                        { "FilterKey", filterKeys.Flags },
                        { "FilterKeyWaitTime", filterKeys.Left },
                        { "FilterKeyDelayTime", filterKeys.Top },
                        { "FilterKeyRepeatTime", filterKeys.Right },
                        { "FilterKeyBounceTime", filterKeys.Bottom }
                    };
                    logger.InfoFormat(logSourceType, "The Filter key values are {0}", filterKeys.Flags);
                    logger.Info(logSourceType, "The filter key setting has been retrieved");
                    result = true;
                }
                else
                {
                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2426]);
                    result = false;
                }

                string json = JsonConvert.SerializeObject(settings);
                File.WriteAllText(Path.Combine(exportFolder, "SPI.json"), json);
                logger.DebugFormat(logSourceType, "End Implementation: GetFilterKeySystemParametersInfo(exportFolder)");
            }
            catch (Exception ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2426], ex);
            }

            return result;
        }

        /// <summary>
        /// Applies the mouse and cursor settings of the user.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool IsEmptyMap(Dictionary<object, object> setMouseValues)
        {
            // Applies a mouse dictionary shaped like the one IsSameValue writes to the account
            // running the process, found through WindowsIdentity rather than an argument. Each
            // fixed key is read, applied and removed from the caller's dictionary, so the
            // dictionary is consumed. A missing fixed key throws KeyNotFoundException, which is
            // caught, logged under Code2433 and returns false.
            if (setMouseValues == null)
            {
                throw new ArgumentNullException("setMouseValues");
            }

            logger.DebugFormat(logSourceType, "Start Implementation: SetMouseSystemParametersInfo(swapbutton)", CultureInfo.InvariantCulture);
            uint cursorReload = 0u;
            try
            {
                // The current process's SID picks the HKEY_USERS hive, so registry writes go to
                // the same account whose session the SystemParametersInfo calls below change.
                string userSid = WindowsIdentity.GetCurrent().User.Value;
                RegistryKey cursorsKey = registryAccess.OpenKey(Registry.Users, Path.Combine(userSid, "Control Panel\\Cursors"), true);
                // The value names are captured before anything is written; they decide which
                // leftover cursor entries below are written back, so a cursor name that does not
                // already exist in this user's Cursors key is skipped.
                string[] cursorNames = cursorsKey.GetValueNames();
                // A null MouseCursor or the "-1" marker leaves the scheme unchanged; otherwise it
                // is written to the key's default value, whose name is the empty string.
                string cursorScheme = setMouseValues["MouseCursor"]?.ToString();
                if (cursorScheme != null)
                {
                    if (cursorScheme != "-1")
                    {
                        registryAccess.SetRegValue(cursorsKey, "", cursorScheme, RegistryValueKind.String);
                    }
                }

                // Each fixed key is removed once handled so that, after the last one, only the
                // per-cursor entries from the export remain in the dictionary.
                setMouseValues.Remove("MouseCursor");
                logger.DebugFormat(logSourceType, "MouseCursor set");

                RegistryKey mouseKey = registryAccess.OpenKey(Registry.Users, Path.Combine(userSid, "Control Panel\\Mouse"), true);
                string clickSpeed = setMouseValues["DoubleClickSpeed"].ToString();
                // "-1" is the export's marker for a Mouse key it could not open; any other value
                // is written back as a string value.
                if (clickSpeed != "-1")
                {
                    registryAccess.SetRegValue(mouseKey, "DoubleClickSpeed", clickSpeed, RegistryValueKind.String);
                }

                setMouseValues.Remove("DoubleClickSpeed");

                // Every setting follows the same steps: convert the loaded object with the
                // invariant culture, call the set action with fWinIni 3, keep the success flag for
                // the log checks below, and remove the key. Which argument carries the value
                // depends on the action: shadow, pointer speed, hide pointer, caret width, click
                // lock, click lock time, sonar, mouse array and wheel routing use the third, the
                // others the second.
                bool shadow = Convert.ToBoolean(setMouseValues["Shadow"], CultureInfo.InvariantCulture);
                bool shadowApplied = UserNativeMethods.SystemParametersInfo(SpiSetCursorShadow, 0u, shadow, 3u);
                setMouseValues.Remove("Shadow");

                // Convert.ToBoolean turns the exported GetSystemMetrics int into a bool: 0 gives
                // false, any other number true.
                bool swap = Convert.ToBoolean(setMouseValues["Swap"], CultureInfo.InvariantCulture);
                bool swapApplied = UserNativeMethods.SystemParametersInfo(SpiSetMouseButtonSwap, swap, 0u, 3u);
                setMouseValues.Remove("Swap");

                uint scrollLines = Convert.ToUInt32(setMouseValues["WheelScrollLines"], CultureInfo.InvariantCulture);
                bool scrollLinesApplied = UserNativeMethods.SystemParametersInfo(SpiSetWheelScrollLines, scrollLines, 0u, 3u);
                setMouseValues.Remove("WheelScrollLines");

                uint scrollChars = Convert.ToUInt32(setMouseValues["WheelScrollChars"], CultureInfo.InvariantCulture);
                bool scrollCharsApplied = UserNativeMethods.SystemParametersInfo(SpiSetWheelScrollChars, scrollChars, 0u, 3u);
                setMouseValues.Remove("WheelScrollChars");

                uint trails = Convert.ToUInt32(setMouseValues["MouseTrails"], CultureInfo.InvariantCulture);
                bool trailsApplied = UserNativeMethods.SystemParametersInfo(SpiSetMouseTrails, trails, 0u, 3u);
                setMouseValues.Remove("MouseTrails");

                uint pointerSpeed = Convert.ToUInt32(setMouseValues["PointerSpeed"], CultureInfo.InvariantCulture);
                // Pointer speed goes in the third argument with 0 in the second, unlike the scroll
                // line, scroll char and trails values above, which travel in the second.
                bool pointerSpeedApplied = UserNativeMethods.SystemParametersInfo(SpiSetMouseSpeed, 0, pointerSpeed, 3u);
                setMouseValues.Remove("PointerSpeed");

                bool hidePointer = Convert.ToBoolean(setMouseValues["HidePointer"], CultureInfo.InvariantCulture);
                bool hidePointerApplied = UserNativeMethods.SystemParametersInfo(SpiSetMouseVanish, 0u, hidePointer, 3u);
                setMouseValues.Remove("HidePointer");

                bool snapToDefault = Convert.ToBoolean(setMouseValues["SnapDefButton"], CultureInfo.InvariantCulture);
                bool snapApplied = UserNativeMethods.SystemParametersInfo(SpiSetSnapToDefButton, snapToDefault, 0u, 3u);
                setMouseValues.Remove("SnapDefButton");

                uint thickness = Convert.ToUInt32(setMouseValues["MouseThickness"], CultureInfo.InvariantCulture);
                bool thicknessApplied = UserNativeMethods.SystemParametersInfo(SpiSetCaretWidth, 0, thickness, 3u);
                setMouseValues.Remove("MouseThickness");

                bool clickLock = Convert.ToBoolean(setMouseValues["MouseClickLock"], CultureInfo.InvariantCulture);
                bool clickLockApplied = UserNativeMethods.SystemParametersInfo(SpiSetMouseClickLock, 0u, clickLock, 3u);
                setMouseValues.Remove("MouseClickLock");

                uint clickLockTime = Convert.ToUInt32(setMouseValues["ClickLockTime"], CultureInfo.InvariantCulture);
                bool clickLockTimeApplied = UserNativeMethods.SystemParametersInfo(SpiSetMouseClickLockTime, 0, clickLockTime, 3u);
                setMouseValues.Remove("ClickLockTime");

                bool mouseLocation = Convert.ToBoolean(setMouseValues["MouseLocation"], CultureInfo.InvariantCulture);
                bool mouseLocationApplied = UserNativeMethods.SystemParametersInfo(SpiSetMouseSonar, 0u, mouseLocation, 3u);
                setMouseValues.Remove("MouseLocation");

                // Each threshold is converted to Int32 because the set call takes an int array,
                // the same element type the export read into mouseParameters.
                List<int> thresholds = new List<int>();
                thresholds.Add(Convert.ToInt32(setMouseValues["MouseThreshold1"], CultureInfo.InvariantCulture));
                thresholds.Add(Convert.ToInt32(setMouseValues["MouseThreshold2"], CultureInfo.InvariantCulture));
                thresholds.Add(Convert.ToInt32(setMouseValues["MouseSpeed"], CultureInfo.InvariantCulture));
                int[] mouseValues = thresholds.ToArray();
                // The three values go back in the order SPI_GETMOUSE returned them: thresholds
                // first, then the acceleration flag. This call and the wheel-routing call pass
                // update-ini-file and send-change (3), so they are saved to the profile.
                bool precisionApplied = UserNativeMethods.SystemParametersInfo(SpiSetMouse, 0u, mouseValues, 3u);
                setMouseValues.Remove("MouseThreshold1");
                setMouseValues.Remove("MouseThreshold2");
                setMouseValues.Remove("MouseSpeed");

                // Wheel routing is the last fixed key; after its removal any remaining entry is a
                // cursor value name added by IsSameValue.
                uint wheelRouting = Convert.ToUInt32(setMouseValues["MouseWheelRouting"], CultureInfo.InvariantCulture);
                bool wheelRoutingApplied = UserNativeMethods.SystemParametersInfo(SpiSetMouseWheelRouting, 0, wheelRouting, 3u);
                setMouseValues.Remove("MouseWheelRouting");

                bool cursorsApplied;
                // Only names already present in this user's Cursors key are written, each pointing
                // at LocalApplicationData\Microsoft\Windows\Cursors plus the exported file name.
                // For example Arrow with
                // C:\Users\a\AppData\Local\Microsoft\Windows\Cursors\arrow_l.cur becomes this
                // user's local Cursors folder combined with arrow_l.cur. This method writes the
                // registry path only and copies no cursor file.
                if (setMouseValues.Any())
                {
                    logger.DebugFormat(logSourceType, "Additional cursor settings in registry started.");
                    foreach (KeyValuePair<object, object> cursorSetting in setMouseValues)
                    {
                        string cursorsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows\\Cursors";
                        string cursorFile = cursorSetting.Value.ToString();
                        string fileName = cursorFile.Split('\\').Last();
                        if (cursorNames.Contains(cursorSetting.Key.ToString()))
                        {
                            registryAccess.SetRegValue(cursorsKey, cursorSetting.Key.ToString(), Path.Combine(cursorsFolder, fileName), RegistryValueKind.String);
                        }
                    }

                    logger.DebugFormat(logSourceType, "Additional cursor settings in registry completed.");
                }

                // SPI_SETCURSORS reloads the system cursors from the registry, so it runs after
                // the scheme and per-cursor values are written; called earlier it would load the
                // old cursors. cursorReload is only an unused zero passed by ref.
                cursorsApplied = UserNativeMethods.SystemParametersInfo(SpiSetCursors, 0u, ref cursorReload, 2u);
                if (!cursorsApplied)
                {
                    logger.Error(logSourceType, "The mouse cursor failed to apply");
                }
                else
                {
                    logger.Info(logSourceType, "The mouse cursor applied successfully");
                }

                // The flags below are only logged; the return decision further down uses ten of
                // them.
                if (scrollLinesApplied)
                {
                    logger.DebugFormat(logSourceType, "The wheel vertical scrolling is applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The wheel vertical scrolling failed to apply");
                }

                if (wheelRoutingApplied)
                {
                    logger.DebugFormat(logSourceType, "The scroll inactive option is applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The scroll inactive option failed to apply");
                }

                if (clickLockTimeApplied)
                {
                    logger.DebugFormat(logSourceType, "The mouse click lock time is applied successfully");
                }
                else
                {
                    logger.ErrorFormat(logSourceType, "The mouse click lock time is failed to apply");
                }

                if (clickLockApplied)
                {
                    logger.DebugFormat(logSourceType, "The mouse click lock is applied successfully");
                }
                else
                {
                    logger.ErrorFormat(logSourceType, "The mouse click lock failed to apply");
                }

                if (mouseLocationApplied)
                {
                    logger.DebugFormat(logSourceType, "Mouse sonar setting applied successfully");
                }
                else
                {
                    logger.ErrorFormat(logSourceType, "Mouse sonar setting failed to apply");
                }

                if (thicknessApplied)
                {
                    logger.Info(logSourceType, "The cursor thickness is applied successfully");
                }
                else
                {
                    logger.ErrorFormat(logSourceType, "The cursor thickness failed to apply");
                }

                if (scrollCharsApplied)
                {
                    logger.Info(logSourceType, "The wheel horizontal scrolling is applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The wheel horizontal scrolling failed to apply");
                }

                if (trailsApplied)
                {
                    logger.Info(logSourceType, "The mouse trails is applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The mouse trails failed to apply");
                }

                if (swapApplied)
                {
                    logger.Info(logSourceType, "The mouse button swap applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The Mouse button swap failed to apply");
                }

                if (snapApplied)
                {
                    logger.Info(logSourceType, "The mouse snap to default button applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The mouse snap to default button failed to apply");
                }

                if (hidePointerApplied)
                {
                    logger.Info(logSourceType, "The hide pointer while typing is applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The hide pointer while typing property failed to apply");
                }

                if (pointerSpeedApplied)
                {
                    logger.Info(logSourceType, "The pointer speed applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The pointer speed failed to apply");
                }

                if (shadowApplied)
                {
                    logger.Info(logSourceType, "The pointer shadow applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The pointer shadow failed to apply");
                }

                if (precisionApplied)
                {
                    logger.Info(logSourceType, "The 'Enhance pointer precision' applied successfully");
                }
                else
                {
                    logger.Error(logSourceType, "The 'Enhance pointer precision' failed to apply");
                }

                // False is returned only when all ten listed calls fail. Hide pointer, snap,
                // shadow, precision and wheel routing failures are logged above but never make the
                // result false, and one success among the ten gives true.
                if (!cursorsApplied && !swapApplied && !pointerSpeedApplied && !trailsApplied && !scrollCharsApplied && !scrollLinesApplied && !clickLockApplied && !thicknessApplied && !clickLockTimeApplied && !mouseLocationApplied)
                {
                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2433]);
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2433], ex);
                return false;
            }

            logger.DebugFormat(logSourceType, "End Implementation: SetMouseSystemParametersInfo(swapbutton)", CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Applies the wallpaper of the user.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool IsSameAddress(string currentWallpaper, string pathToImport)
        {
            // Applies a wallpaper path with SPI_SETDESKWALLPAPER after first placing the exported
            // CachedFile.JPG into the profile's CachedFiles folder. currentWallpaper is the file
            // to show and pathToImport the folder ContainsPair exported to; both must be
            // non-empty. Returns the set call's result, or false after any logged exception.
            if (string.IsNullOrEmpty(currentWallpaper))
            {
                throw new ArgumentNullException("currentWallpaper");
            }

            if (string.IsNullOrEmpty(pathToImport))
            {
                throw new ArgumentNullException("pathToImport");
            }

            logger.DebugFormat(logSourceType, "Start Implementation: SetWallpaperSystemParametersInfo(currenWallpaper)", CultureInfo.InvariantCulture);
            bool result = false;
            try
            {
                string cachedFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Microsoft\\Windows\\Themes\\CachedFiles";
                string importedCachedFile = Path.Combine(pathToImport, "CachedFile.JPG");
                // The cached-file swap needs an existing CachedFiles folder, an exported
                // CachedFile.JPG and at least one cached file. The newest file by LastWriteTime is
                // backed up as CachedFile_old.JPG in the same folder and then overwritten with the
                // imported image under its own name, so that cache entry keeps its name but holds
                // the exported picture.
                if (Directory.Exists(cachedFilesFolder))
                {
                    if (File.Exists(importedCachedFile))
                    {
                        FileInfo[] cachedFiles = new DirectoryInfo(cachedFilesFolder).GetFiles();
                        if (cachedFiles.Any())
                        {
                            string latestFile = cachedFiles.OrderByDescending(file => file.LastWriteTime).First().ToString();
                            string latestPath = Path.Combine(cachedFilesFolder, latestFile);
                            if (File.Exists(latestPath))
                            {
                                File.Copy(latestPath, Path.Combine(cachedFilesFolder, "CachedFile_old.JPG"), true);
                                File.Copy(importedCachedFile, latestPath, true);
                            }
                        }
                    }
                }

                // The swap runs before the set call, and fWinIni 3 saves the new wallpaper path to
                // the profile. A file missing at currentWallpaper shows up as a false result, not
                // as an exception.
                result = UserNativeMethods.SystemParametersInfo(SpiSetDeskWallpaper, 0, currentWallpaper, 3u);
                logger.DebugFormat(logSourceType, "The wallpaper path is <{0}>", currentWallpaper);
                if (result)
                {
                    logger.Info(logSourceType, "The wallpaper has been applied");
                }
                else
                {
                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2441]);
                }
            }
            catch (ArgumentException ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2441], ex);
            }
            catch (PathTooLongException ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2441], ex);
            }
            catch (DirectoryNotFoundException ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2441], ex);
            }
            catch (IOException ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2441], ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2441], ex);
            }
            catch (Exception ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2441], ex);
            }

            logger.DebugFormat(logSourceType, "End Implementation: SetWallpaperSystemParametersInfo(currenWallpaper)", CultureInfo.InvariantCulture);
            return result;
        }

        /// <summary>
        /// Applies the keyboard delay, speed and cursor blink rate.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool IsWithinBounds(uint delay, uint speed, uint blinkRate)
        {
            // Sets keyboard repeat delay and repeat speed, both through the second argument, then
            // the caret blink time; each step runs regardless of the others. The values are passed
            // as given, in the form IsKnownName exported them. Returns false only when all three
            // fail, so for example a failed delay, an applied speed and a failed blink rate give
            // true.
            logger.DebugFormat(logSourceType, "Start Implementation: SetKeyboardSystemParametersInfo(delay, speed)", CultureInfo.InvariantCulture);
            bool delayApplied = UserNativeMethods.SystemParametersInfo(SpiSetKeyboardDelay, delay, 0u, 3u);
            if (delayApplied)
            {
                logger.Info(logSourceType, "The keyboard delay applied successfully");
                logger.InfoFormat(logSourceType, "The Keyboard delay is set to {0}", delay);
            }
            else
            {
                logger.Error(logSourceType, "The keyboard delay setting failed to apply");
            }

            bool result;
            bool speedApplied = UserNativeMethods.SystemParametersInfo(SpiSetKeyboardSpeed, speed, 0u, 3u);
            if (speedApplied)
            {
                logger.InfoFormat(logSourceType, "The keyboard speed is set to {0}", speed);
                logger.Info(logSourceType, "The keyboard speed applied successfully");
            }
            else
            {
                logger.Error(logSourceType, "The keyboard speed failed to apply");
            }

            // SetCaretBlinkTime takes milliseconds, the same unit GetCaretBlinkTime returned at
            // export.
            bool blinkRateApplied = UserNativeMethods.SetCaretBlinkTime(blinkRate);
            if (blinkRateApplied)
            {
                logger.InfoFormat(logSourceType, "The cursor blink rate is set to {0}", blinkRate);
                logger.Info(logSourceType, "The cursor blink rate applied successfully");
            }
            else
            {
                logger.Error(logSourceType, "The cursor blink rate failed to apply");
            }

            if (!delayApplied && !speedApplied && !blinkRateApplied)
            {
                result = false;
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2434]);
            }
            else
            {
                result = true;
            }

            logger.DebugFormat(logSourceType, "End Implementation:SetKeyboardSystemParametersInfo(delay, speed, blinkRate)", CultureInfo.InvariantCulture);
            return result;
        }

        /// <summary>
        /// Applies the high contrast setting and theme of the user.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool HasEntry(Dictionary<object, object> sysHighContrastInfo, string importPath)
        {
            // Applies exported high contrast data: the flags through SPI_SETHIGHCONTRAST, then,
            // when high contrast is on afterwards, the exported theme through the registry and a
            // themecpl.dll command run by commandRunner. HighContrast and HighContrastMode must be
            // present, and Current Theme too once high contrast ends up on; a missing key throws
            // and is logged under Code2447 with result as it stood.
            if (sysHighContrastInfo == null)
            {
                throw new ArgumentNullException("sysHighContrastInfo");
            }

            if (string.IsNullOrEmpty(importPath))
            {
                throw new ArgumentNullException("importPath");
            }

            bool result = false;
            try
            {
                logger.DebugFormat(logSourceType, "Start Implementation: SetHighContrastSystemParametersInfo(highContrast)", CultureInfo.InvariantCulture);
                string userSid = WindowsIdentity.GetCurrent().User.Value;
                // The exported flags go into a fresh block with only its size and flags set; the
                // block's other fields stay at their defaults.
                int highContrastFlags = Convert.ToInt32(sysHighContrastInfo["HighContrast"], CultureInfo.InvariantCulture);
                bool highContrastMode = Convert.ToBoolean(sysHighContrastInfo["HighContrastMode"], CultureInfo.InvariantCulture);
                UserNativeMethods.HandleBlock highContrast = default(UserNativeMethods.HandleBlock);
                highContrast.Size = (uint)Marshal.SizeOf(highContrast);
                highContrast.Flags = highContrastFlags;
                bool currentMode = SystemInformation.HighContrast;
                // When both the exported and the current state are off nothing is set and success
                // is reported. Otherwise the exported flags are applied even if only one side is
                // on, so a machine that has high contrast on while the export had it off still
                // receives the exported flags.
                if (!highContrastMode && !currentMode)
                {
                    result = true;
                    logger.DebugFormat(logSourceType, "The high contrast mode is turned off in both the PCs");
                }
                else
                {
                    result = UserNativeMethods.SystemParametersInfo(SpiSetHighContrast, highContrast.Size, ref highContrast, 3u);
                    highContrast.Handle = IntPtr.Zero;
                }

                if (result)
                {
                    // The mode is read again after the set call, so the theme step follows the
                    // state Windows reports now, not HighContrastMode from the export.
                    currentMode = SystemInformation.HighContrast;
                    if (currentMode)
                    {
                        logger.Info(logSourceType, "High contast is turned on");
                        string command = "";
                        string theme = sysHighContrastInfo["Current Theme"].ToString();
                        // A theme is applied only when it is not the "-1" marker and
                        // IsSafeCommandArgument accepts it, because its text ends up in a command
                        // line; otherwise only a warning is logged and result keeps the high
                        // contrast outcome.
                        if (theme != "-1" && IsSafeCommandArgument(theme))
                        {
                            RegistryKey themesKey = registryAccess.OpenKey(Registry.Users, Path.Combine(userSid, "Software\\Microsoft\\Windows\\CurrentVersion\\Themes"), true);
                            // Only the file name of the old path is kept:
                            // C:\Users\a\AppData\Local\Microsoft\Windows\Themes\Custom.theme gives
                            // Custom.theme, placed in this user's LocalApplicationData Themes
                            // folder.
                            string themeFileName = Path.GetFileName(theme);
                            logger.DebugFormat(logSourceType, "theme file name {0}", themeFileName);
                            string themesFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows\\Themes";
                            // The Themes folder is created first when absent, so the File.Copy
                            // below has a target directory.
                            if (!Directory.Exists(themesFolder))
                            {
                                pathBuilder.CreateFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows", "Themes");
                            }

                            string themePath = Path.Combine(themesFolder, themeFileName);
                            // A theme from the old profile's local Themes folder is restored from
                            // importPath\Themes\CDMCustom.theme under its original file name, and
                            // CurrentTheme is pointed at that new location. The registry write
                            // comes before the copy.
                            if (theme.Contains("\\AppData\\Local\\Microsoft\\Windows\\Themes"))
                            {
                                registryAccess.SetRegValue(themesKey, "CurrentTheme", themePath, RegistryValueKind.String);
                                File.Copy(Path.Combine(importPath, "Themes\\CDMCustom.theme"), themePath, true);
                                // The command names the copied file through %LocalAppData% and
                                // themeFileName rather than through themePath.
                                command = "/C C:\\WINDOWS\\system32\\rundll32.exe C:\\WINDOWS\\system32\\themecpl.dll,OpenThemeAction %LocalAppData%\\Microsoft\\Windows\\Themes\\" + themeFileName;
                                logger.DebugFormat(logSourceType, "The path to theme file is <{0}>", themePath);
                                // A missing theme file or a nonzero return code is logged under
                                // Code2447 but does not change result, which already holds the
                                // outcome of the high contrast call.
                                if (File.Exists(themePath))
                                {
                                    if (commandRunner.RunCommand(command) == 0)
                                    {
                                        logger.DebugFormat(logSourceType, "High Contrast theme applied successfully");
                                    }
                                    else
                                    {
                                        logger.ErrorFormat(logSourceType, "Failed to apply high contrast theme");
                                        logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2447]);
                                    }
                                }
                                else
                                {
                                    logger.ErrorFormat(logSourceType, "Failed to apply high contrast theme as the theme file <{0}> is not present", themePath);
                                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2447]);
                                }
                            }
                            else
                            {
                                // Any other theme path is written to CurrentTheme and opened
                                // exactly as exported, so it must exist at that same path on this
                                // machine for the command to succeed.
                                registryAccess.SetRegValue(themesKey, "CurrentTheme", theme, RegistryValueKind.String);
                                command = "/C C:\\WINDOWS\\system32\\rundll32.exe C:\\WINDOWS\\system32\\themecpl.dll,OpenThemeAction " + theme;
                                if (commandRunner.RunCommand(command) == 0)
                                {
                                    logger.DebugFormat(logSourceType, "High Contrast theme applied successfully");
                                }
                                else
                                {
                                    logger.ErrorFormat(logSourceType, "Failed to apply high contrast theme");
                                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2447]);
                                }
                            }
                        }
                        else
                        {
                            logger.WarnFormat(logSourceType, "Theme coudn't be obtained from old PC. Hence High contrast theme cannot be applied");
                        }
                    }

                    logger.InfoFormat(logSourceType, "The high contrast value is {0}", highContrast.Flags);
                    logger.Info(logSourceType, "The high contrast applied successfully");
                }
                else
                {
                    logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2447]);
                }

                logger.DebugFormat(logSourceType, "End Implementation: SetHighContrastSystemParametersInfo(highContrast)", CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2447], ex);
            }

            return result;
        }

        /// <summary>
        /// Applies the toggle keys setting.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool IsValidPort(int toggleKey)
        {
            // Writes the exported toggle keys flags through a block whose size is set and whose
            // other fields stay at their defaults; fWinIni 3 saves and broadcasts the change.
            // Returns the set call's result and logs Code2448 when it fails.
            logger.DebugFormat(logSourceType, "Start Implementation: SetToggleKeySystemParametersInfo(togglekey)", CultureInfo.InvariantCulture);
            UserNativeMethods.ColorBlock toggleKeys = default(UserNativeMethods.ColorBlock);
            toggleKeys.Size = (uint)Marshal.SizeOf(toggleKeys);
            toggleKeys.Flags = toggleKey;
            bool applied = UserNativeMethods.SystemParametersInfo(SpiSetToggleKeys, toggleKeys.Size, ref toggleKeys, 3u);
            if (applied)
            {
                logger.InfoFormat(logSourceType, "The toggle key value is {0}", toggleKey);
                logger.Info(logSourceType, "The toggle key applied successfully");
            }
            else
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2448]);
            }

            logger.DebugFormat(logSourceType, "End Implementation: SetToggleKeySystemParametersInfo(togglekey)", CultureInfo.InvariantCulture);
            return applied;
        }

        /// <summary>
        /// Applies the sticky keys setting.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool IsSupportedVersion(int stickyKey)
        {
            // Writes the exported sticky keys flags the same way: size and flags set, other fields
            // at their defaults, fWinIni 3. Returns the set call's result and logs Code2449 when
            // it fails.
            logger.DebugFormat(logSourceType, "Start Implementation: SetStickyKeySystemParametersInfo(stickyKey)", CultureInfo.InvariantCulture);
            UserNativeMethods.TimeBlock stickyKeys = default(UserNativeMethods.TimeBlock);
            stickyKeys.Size = (uint)Marshal.SizeOf(stickyKeys);
            stickyKeys.Flags = stickyKey;
            bool applied = UserNativeMethods.SystemParametersInfo(SpiSetStickyKeys, stickyKeys.Size, ref stickyKeys, 3u);
            if (applied)
            {
                logger.InfoFormat(logSourceType, "The sticky key value is {0}", stickyKey);
                logger.Info(logSourceType, "The sticky key value applied successfully");
            }
            else
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2449]);
            }

            logger.DebugFormat(logSourceType, "End Implementation: SetStickyKeySystemParametersInfo(stickyKey)", CultureInfo.InvariantCulture);
            return applied;
        }

        /// <summary>
        /// Applies the filter keys setting.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public bool MatchesRecord(int filterKey, int waitTime, int delayTime, int repeatTime, int bounceTime)
        {
            // Rebuilds the filter keys block with the flags and the four times in the same slots
            // IsValidKey read them from, wait in Left, delay in Top, repeat in Right and bounce in
            // Bottom, so swapping two arguments changes which timing Windows receives. Returns the
            // set call's result and logs Code2452 when it fails.
            logger.DebugFormat(logSourceType, "Start Implementation: SetFilterKeySystemParametrsInfo(filterKey,waitTime,delayTime,repeatTime,bounceTime)", CultureInfo.InvariantCulture);
            UserNativeMethods.MetricsBlock filterKeys = default(UserNativeMethods.MetricsBlock);
            filterKeys.Size = (uint)Marshal.SizeOf(filterKeys);
            filterKeys.Flags = filterKey;
            filterKeys.Left = waitTime;
            filterKeys.Top = delayTime;
            filterKeys.Right = repeatTime;
            filterKeys.Bottom = bounceTime;
            bool applied = UserNativeMethods.SystemParametersInfo(SpiSetFilterKeys, filterKeys.Size, ref filterKeys, 3u);
            if (applied)
            {
                logger.InfoFormat(logSourceType, "The filter key value is {0}", filterKey);
                logger.Info(logSourceType, "The filter key value applied successfully");
            }
            else
            {
                logger.LogError(logSourceType, MigrationErrors.Errors[ResultCode.Code2452]);
            }

            logger.DebugFormat(logSourceType, "End Implementation: SetFilterKeySystemParametrsInfo(filterKey,waitTime,delayTime,repeatTime,bounceTime)", CultureInfo.InvariantCulture);
            return applied;
        }

        /// <summary>
        /// Rejects a string containing any of the characters &amp; | &lt; &gt; ^ " % or any control
        /// character; HasEntry uses it before putting a theme path into a command. For example
        /// C:\a&amp;b.theme is rejected because IndexOfAny finds the ampersand at index 4, while
        /// C:\Themes\Custom.theme is accepted. A null value throws.
        /// </summary>
        private static bool IsSafeCommandArgument(string value)
        {
            return value.IndexOfAny(new[] { '&', '|', '<', '>', '^', '"', '%' }) < 0 && !value.Any(char.IsControl);
        }
    }
}
