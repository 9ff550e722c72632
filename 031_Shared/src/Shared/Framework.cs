/*
 * Declares shared flag enums, an interop struct and a script-invocation contract, with no
 * behaviour of their own. Callers combine the flags with bitwise operators, and implementers of
 * the interface decide how a script and its named string parameters are run.
 */
#pragma warning disable

using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Permissions;

using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Management;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration.Provider;

using System.IO.Compression;

    namespace Shared {
        [Flags]
        public enum AccessFlags : uint {
            Read = 1u,
            /// <summary>
            /// Aliases reuse existing values, so they combine the same way, and turning a value
            /// back into a name may return either member.
            /// </summary>
            ReadAlias = 1u,
            Write = 2u,
            WriteAlias = 2u,
            Execute = 4u,
            ExecuteAlias = 4u,
            ExecuteLegacy = 4u,
            Delete = 8u,
            Append = 16u,
            Create = 32u,
            CreateAlias = 32u,
            Modify = 64u,
            Hidden = 128u,
            WriteAttributes = 256u,
            AllAccess = 2032127u,
            StandardRights = 1179785u,
            ReadWriteExecute = 1179926u,
            ReadWrite = 1179808u,
        }
    }
    namespace Shared {
        using System.Management;
        using System.Collections.ObjectModel;
        using System.Management.Automation;
        public interface IScriptInvoker {
            /// <summary>
            /// Parameters travel as name-to-string pairs, and the run's output comes back as a
            /// PSObject collection.
            /// </summary>
            Collection<PSObject> InvokeScript(string script, Dictionary<string, string> parameters);
        }
    }
    namespace Shared {
        [Flags]
        public enum OptionFlags : uint {
            ExtendedMode = 8192u,
        }
    }
    namespace Shared {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct NativeLabelEntry {
            public int Code;
            /// <summary>
            /// ByValTStr embeds Label inline as a fixed 256-character Unicode buffer, so the struct
            /// size stays constant and longer text is cut when marshaled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Label;
        }
    }
    namespace Shared {
        internal enum ToggleState : uint {
            /// <summary>
            /// Off is zero, so a default-initialized field reads as Off.
            /// </summary>
            Off = 0u,
            On = 1u,
        }
    }
    namespace Shared {
        [Flags]
        public enum Capabilities : uint {
            Read = 1u,
            Write = 2u,
            Execute = 4u,
            /// <summary>
            /// ReadWrite equals Read | Write (1 + 2 = 3), and All adds Execute (3 + 4 = 7), so both
            /// depend on the single bits keeping their values.
            /// </summary>
            ReadWrite = 3u,
            All = 7u,
        }
    }
