// Stand-in for the Windows command interpreter running reg.exe (cmd.exe /C reg query "KEY" /s and
// cmd.exe /C reg import "FILE"), which the settings migration's registry export and import use:
// answers both over this machine's registry (Mono's Microsoft.Win32.Registry) in reg.exe's output
// and .reg file formats. Any other command exits with 1. Given to RegistryFileManager through its
// ICommandRunner constructor.
namespace Migration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using Microsoft.Win32;

    public sealed class RegCommandRunner : ICommandRunner
    {
        public int RunCommand(string command)
        {
            string output = string.Empty;
            return RunCommandWithOutput(command, ref output);
        }

        public int RunCommandWithOutput(string command, ref string output)
        {
            Match query = Regex.Match(command ?? string.Empty, "^/C reg query \"([^\"]+)\" /s$");
            if (query.Success)
            {
                using (RegistryKey key = Open(query.Groups[1].Value, false))
                {
                    if (key == null)
                    {
                        return 1;
                    }

                    var sb = new StringBuilder();
                    Query(key, query.Groups[1].Value.TrimEnd('\\'), sb);
                    output = sb.ToString();
                    return 0;
                }
            }

            Match import = Regex.Match(command ?? string.Empty, "^/C reg import \"([^\"]+)\"$");
            return import.Success && File.Exists(import.Groups[1].Value) ? Import(File.ReadAllLines(import.Groups[1].Value)) : 1;
        }

        private static RegistryKey Open(string path, bool create)
        {
            int slash = path.IndexOf('\\');
            string hive = slash < 0 ? path : path.Substring(0, slash);
            string subKey = slash < 0 ? string.Empty : path.Substring(slash + 1).TrimEnd('\\');
            RegistryKey root;
            switch (hive.ToUpperInvariant())
            {
                case "HKEY_CURRENT_USER": case "HKCU": root = Registry.CurrentUser; break;
                case "HKEY_LOCAL_MACHINE": case "HKLM": root = Registry.LocalMachine; break;
                case "HKEY_USERS": case "HKU": root = Registry.Users; break;
                default: return null;
            }

            return subKey.Length == 0 ? root : create ? root.CreateSubKey(subKey) : root.OpenSubKey(subKey);
        }

        /// <summary>reg query /s: a blank line, the key's full name, its values indented by four spaces.</summary>
        private static void Query(RegistryKey key, string name, StringBuilder sb)
        {
            sb.Append("\r\n").Append(name).Append("\r\n");
            foreach (string valueName in key.GetValueNames())
            {
                object value = key.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                string type, data;
                switch (key.GetValueKind(valueName))
                {
                    case RegistryValueKind.DWord: type = "REG_DWORD"; data = "0x" + ((int)value).ToString("x", CultureInfo.InvariantCulture); break;
                    case RegistryValueKind.QWord: type = "REG_QWORD"; data = "0x" + ((long)value).ToString("x", CultureInfo.InvariantCulture); break;
                    case RegistryValueKind.Binary: type = "REG_BINARY"; data = BitConverter.ToString((byte[])value).Replace("-", string.Empty); break;
                    case RegistryValueKind.MultiString: type = "REG_MULTI_SZ"; data = string.Join("\\0", (string[])value); break;
                    case RegistryValueKind.ExpandString: type = "REG_EXPAND_SZ"; data = (string)value; break;
                    default: type = "REG_SZ"; data = Convert.ToString(value, CultureInfo.InvariantCulture); break;
                }

                sb.Append("    ").Append(valueName.Length == 0 ? "(Default)" : valueName).Append("    ").Append(type).Append("    ").Append(data).Append("\r\n");
            }

            foreach (string subKeyName in key.GetSubKeyNames())
            {
                using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                {
                    Query(subKey, name + "\\" + subKeyName, sb);
                }
            }
        }

        /// <summary>reg import: [key] lines open (create) keys, "name"=data / @=data lines set values.</summary>
        private static int Import(string[] lines)
        {
            RegistryKey key = null;
            try
            {
                foreach (string line in lines.Select(l => l.TrimEnd('\r')))
                {
                    if (line.StartsWith("[", StringComparison.Ordinal) && line.EndsWith("]", StringComparison.Ordinal))
                    {
                        key?.Dispose();
                        key = Open(line.Substring(1, line.Length - 2), true);
                        continue;
                    }

                    Match value = Regex.Match(line, "^(@|\"((?:[^\"\\\\]|\\\\.)*)\")=(.*)$");
                    if (!value.Success || key == null)
                    {
                        continue;
                    }

                    string name = value.Groups[1].Value == "@" ? string.Empty : Unescape(value.Groups[2].Value);
                    string data = value.Groups[3].Value;
                    if (data.StartsWith("\"", StringComparison.Ordinal))
                    {
                        key.SetValue(name, Unescape(data.Substring(1, data.Length - 2)), RegistryValueKind.String);
                    }
                    else if (data.StartsWith("dword:", StringComparison.Ordinal))
                    {
                        key.SetValue(name, unchecked((int)uint.Parse(data.Substring(6), NumberStyles.HexNumber, CultureInfo.InvariantCulture)), RegistryValueKind.DWord);
                    }
                    else
                    {
                        Match hex = Regex.Match(data, "^hex(?:\\(([0-9a-f]+)\\))?:(.*)$");
                        byte[] bytes = hex.Groups[2].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(b => byte.Parse(b, NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
                        switch (hex.Groups[1].Value)
                        {
                            case "2": key.SetValue(name, Encoding.Unicode.GetString(bytes).TrimEnd('\0'), RegistryValueKind.ExpandString); break;
                            case "7": key.SetValue(name, Encoding.Unicode.GetString(bytes).TrimEnd('\0').Split('\0'), RegistryValueKind.MultiString); break;
                            case "b": key.SetValue(name, BitConverter.ToInt64(bytes.Concat(new byte[8]).Take(8).ToArray(), 0), RegistryValueKind.QWord); break;
                            default: key.SetValue(name, bytes, RegistryValueKind.Binary); break;
                        }
                    }
                }

                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
            finally
            {
                key?.Dispose();
            }
        }

        private static string Unescape(string text)
        {
            return Regex.Replace(text, "\\\\(.)", "$1");
        }
    }
}
