/*
 * Defines message types that derive from MessageBase. Each type fixes its routing pair through
 * read-only Command and MessageID overrides, so a pairing reply, a network detail reply, a device
 * connection notice and a network Get request are told apart by that pair alone. Most of these
 * types add plain properties and a ToString that builds one comma-separated line of name and value
 * pairs, ending with the inherited Component, NewPC and JobID. Two static extension classes turn
 * lists of DriveMapping and FileEntry into one joined string for the same kind of text output.
 */
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Diagnostics.CodeAnalysis;
using App.Markers;

namespace MimeLio
{
    #region Pairing

    namespace Pairing
    {
        namespace In
        {
            /// <summary>
            /// Pairing reply whose only data of its own is the verification code. Its routing pair
            /// is Command "VerificationCodeResponse" with MessageID "Pairing".
            /// </summary>
            [ExcludeFromCodeCoverage]
            public class VerificationCodeResponse : MessageBase
            {
                public VerificationCodeResponse()
                {
                }
                /// <summary>
                /// Returns a constant and has no setter, so every instance reports the same Command
                /// whatever its state, and the value cannot be assigned.
                /// </summary>
                public override string Command
                {
                    get
                    {
                        return "VerificationCodeResponse";
                    }
                }
                public override string MessageID
                {
                    get
                    {
                        return "Pairing";
                    }
                }

                private string _verificationCode;
                public string VerificationCode
                {
                    get
                    {
                        return _verificationCode;
                    }
                    set
                    {
                        _verificationCode = value;
                    }
                }
                public override string ToString()
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Command: " + Command + ", ");
                    sb.Append("MessageID: " + MessageID + ", ");
                    // Wraps the code in <# and #> so that an empty or whitespace code still shows
                    // visible bounds. A null code gives "<##>", because string concatenation
                    // treats null as empty.
                    sb.Append("VerificationCode: <#" + VerificationCode + "#>, ");
                    sb.Append("Component: " + Component + ", ");
                    // string.Format accepts NewPC whatever its type and renders it with that
                    // value's own ToString.
                    sb.Append(string.Format("NewPC: {0}, ", NewPC));
                    // JobID comes last and gets no trailing separator, unlike every field before
                    // it.
                    sb.Append("JobID: " + JobID);

                    return sb.ToString();
                }
            }
        }
    }

    #endregion

    #region Network

    namespace Network
    {
        namespace Out
        {
            /// <summary>The paired device lost or back (025 pairing worker).</summary>
            [ExcludeFromCodeCoverage]
            public class DeviceConnectionMessage : MessageBase
            {
                /// <summary>
                /// This type declares no ToString override, so its text form comes from MessageBase
                /// or object.
                /// </summary>
                public override string Command { get { return "DeviceConnectionMessage"; } }
                public override string MessageID { get { return "Network"; } }
                /// <summary>
                /// Device and Network are nested detail objects, and both stay null until assigned.
                /// </summary>
                public DeviceConnectionDetails Device { get; set; }
                public NetworkConnectionDetails Network { get; set; }
            }

            /// <summary>
            /// Plain holder of two strings, used by both DeviceConnectionMessage and
            /// DetailResponse, so the device is described with the same shape in either message.
            /// </summary>
            public class DeviceConnectionDetails
            {
                public string DeviceIdentifier { get; set; }
                public string DeviceType { get; set; }
            }

            /// <summary>
            /// Plain holder of two strings, shared in the same way as DeviceConnectionDetails by
            /// both network messages.
            /// </summary>
            public class NetworkConnectionDetails
            {
                public string Address { get; set; }
                public string ConnectionType { get; set; }
            }

            /// <summary>
            /// A reply carrying Wi-Fi, wired and status data. It shares MessageID "Network" with
            /// Get, and only Command tells the two apart.
            /// </summary>
            [ExcludeFromCodeCoverage]
            public class DetailResponse : MessageBase
            {
                public DetailResponse()
                {
                }
                public override string Command
                {
                    get
                    {
                        return "DetailResponse";
                    }
                }
                public override string MessageID
                {
                    get
                    {
                        return "Network";
                    }
                }

                private WifiStatus _wifiInfo;
                public WifiStatus WifiInfo
                {
                    get
                    {
                        return _wifiInfo;
                    }
                    set
                    {
                        _wifiInfo = value;
                    }
                }
                private LanguageSetting _lanInfo;
                public LanguageSetting LanInfo
                {
                    get
                    {
                        return _lanInfo;
                    }
                    set
                    {
                        _lanInfo = value;
                    }
                }
                private string _details;
                public string Details
                {
                    get
                    {
                        return _details;
                    }
                    set
                    {
                        _details = value;
                    }
                }
                /// <summary>
                /// Defaults to 0 when never assigned, so a printed zero looks the same as an unset
                /// value.
                /// </summary>
                private int _failureCode;
                public int FailureCode
                {
                    get
                    {
                        return _failureCode;
                    }
                    set
                    {
                        _failureCode = value;
                    }
                }
                /// <summary>The device and network of the link to the paired PC (025).</summary>
                public DeviceConnectionDetails Device { get; set; }
                public NetworkConnectionDetails Network { get; set; }

                /// <summary>
                /// Defaults to false until set.
                /// </summary>
                private bool _networkStatus;
                public bool NetworkStatus
                {
                    get
                    {
                        return _networkStatus;
                    }
                    set
                    {
                        _networkStatus = value;
                    }
                }

                public override string ToString()
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Command: " + Command + ", ");
                    sb.Append("MessageID: " + MessageID + ", ");
                    // Checks WifiInfo for null before calling ToString, so a missing status prints
                    // the literal "null" instead of throwing. The ?? also covers a ToString that
                    // itself returns null.
                    sb.Append("WifiInfo: " + ((WifiInfo == null ? null : WifiInfo.ToString()) ?? "null") + ", ");
                    sb.Append("LanInfo: " + ((LanInfo == null ? null : LanInfo.ToString()) ?? "null") + ", ");
                    // Details is concatenated directly, so a null value prints as nothing between
                    // "Details: " and the comma.
                    sb.Append("Details: " + Details + ", ");
                    // An unset code prints as "FailureCode: 0, ".
                    sb.Append(string.Format("FailureCode: {0}, ", FailureCode));
                    sb.Append(string.Format("NetworkStatus: {0}, ", NetworkStatus));
                    // Component, NewPC and JobID are inherited members and close the line in the
                    // same order as in the other ToString overrides.
                    sb.Append("Component: " + Component + ", ");
                    sb.Append(string.Format("NewPC: {0}, ", NewPC));
                    sb.Append("JobID: " + JobID);
                    return sb.ToString();
                }
            }
        }    

        namespace In
        {
            /// <summary>
            /// Request with no fields of its own. Command "Get" with MessageID "Network" routes it,
            /// and its ToString lists only the routing pair and the inherited values.
            /// </summary>
            [ExcludeFromCodeCoverage]
            public class Get : MessageBase
            {
                public Get()
                {
                }
                public override string Command
                {
                    get
                    {
                        return "Get";
                    }
                }
                public override string MessageID
                {
                    get
                    {
                        return "Network";
                    }
                }
                public override string ToString()
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Command: " + Command + ", ");
                    sb.Append("MessageID: " + MessageID + ", ");
                    sb.Append("Component: " + Component + ", ");
                    sb.Append(string.Format("NewPC: {0}, ", NewPC));
                    sb.Append("JobID: " + JobID);

                    return sb.ToString();
                }
            }
        }
    }    

    #endregion
}


namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public static class DriveMapListFormatter
    {
        /// <summary>
        /// Extension method called as list.JoinItems(). A null or empty list gives null rather than
        /// an empty string, so callers must handle null. Each item's ToString is followed by ", ",
        /// so items printing "A" and "B" yield "A, B, " with a trailing separator.
        /// </summary>
        public static string JoinItems(this List<DriveMapping> theSteps)
        {
            if (theSteps != null)
            {
                if (theSteps.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    // A null item in the list throws NullReferenceException at info.ToString().
                    foreach (var info in theSteps)
                    {
                        sb.Append(info.ToString());
                        sb.Append(", ");
                    }
                    return sb.ToString();
                }
            }
            return null;
        }
    }
    [ExcludeFromCodeCoverage]
    public static class ListFormatter
    {
        /// <summary>
        /// Same logic as JoinItems but for FileEntry lists: a null or empty list gives null, and
        /// otherwise each entry's text is followed by ", ".
        /// </summary>
        public static string JoinRecords(this List<FileEntry> theSteps)
        {

            if (theSteps != null)
            {
                if (theSteps.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    // A null entry throws NullReferenceException when its ToString is called.
                    foreach (var info in theSteps)
                    {
                        sb.Append(info.ToString());
                        sb.Append(", ");
                    }
                    return sb.ToString();
                }
            }
            return null;
        }
    }
}
