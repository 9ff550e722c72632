/*
 * Writes a single key/value pair into an INI file through the Win32 WritePrivateProfileString
 * call, with debug log lines before and after the write. The file path is fixed when the instance
 * is created.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Migration
{
    [ExcludeFromCodeCoverage]
    public sealed class IniFile
    { 
        /// <summary>
        /// Resolved once per instance by the field initializer, so every WriteValue call on that
        /// instance targets the same file.
        /// </summary>
        private readonly string _path = PathProvider.GetIniFilePath();  
        private static readonly ILogger _logger = LogManager.Instance.GetLogger(StringHolder.Text);
        private static readonly Type logSourceType = typeof(IniFile);

        public IniFile()
        {
        }

        public void WriteValue(string section, string iniOption, string value)
        {
            _logger.Debug(logSourceType, "Start Implementation: IniWriteValue(section={0}, iniOption={1}, value={2})", section, iniOption, value);
            long result = WritePrivateProfileString(section, iniOption, value, _path);
            _logger.Debug(logSourceType, "End Implementation: IniWriteValue(section={0}, iniOption={1}, value={2})", section, iniOption, value);
        }

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string value, string filePath); 
    }
}
