using System;
using System.Linq;
using System.Text;
using CdmMessages;
using System.Diagnostics.CodeAnalysis;

namespace CdmMessaging.Network.Out
{
    /// <summary>
    /// Defines the <see cref="Status" />
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class Status : MessageBase
    {
        /// <summary>
        /// Defines the _Details
        /// </summary>
        private string _Details;

        /// <summary>
        /// Defines the _FailureCode
        /// </summary>
        private int _FailureCode;

        /// <summary>
        /// Defines the _Wifi
        /// </summary>
        private WifiInfo _Wifi;

        /// <summary>
        /// Defines the _Lan
        /// </summary>
        private LanInfo _Lan;

        /// <summary>
        /// Defines the _NetworkStatus
        /// </summary>
        private Boolean _NetworkStatus;

        /// <summary>
        /// Gets the Command
        /// </summary>
        public override String Command { get => "Status"; }

        /// <summary>
        /// Gets the MessageID
        /// </summary>
        public override String MessageID { get => "Network"; }

        /// <summary>
        /// Gets or sets the Details
        /// </summary>
        public string Details { get => _Details; set => _Details = value; }

        /// <summary>
        /// Gets or sets the FailureCode
        /// </summary>
        public int FailureCode { get => _FailureCode; set => _FailureCode = value; }

        /// <summary>
        /// Gets or sets the Wifi
        /// </summary>
        public WifiInfo Wifi { get => _Wifi; set => _Wifi = value; }

        /// <summary>
        /// Gets or sets the Lan
        /// </summary>
        public LanInfo Lan { get => _Lan; set => _Lan = value; }

        /// <summary>
        /// Gets or sets the NetworkStatus
        /// </summary>
        public bool NetworkStatus { get => _NetworkStatus; set => _NetworkStatus = value; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Each field is written as "Label: value" and separated by ", ", with the last field
            // having no trailing separator.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Command: " + Command + ", ");
            stringBuilder.Append("MessageID: " + MessageID + ", ");
            // A null Details concatenates as an empty string rather than throwing, so null and
            // empty print alike.
            stringBuilder.Append("Details: " + Details + ", ");
            // FailureCode is a value type and always prints a number; an unset code shows as 0.
            stringBuilder.Append($"FailureCode: {FailureCode}, ");
            // Wifi is checked for null explicitly because calling ToString on a null reference
            // would throw; a missing Wifi is printed as the word "null" so it is distinguishable
            // from a Wifi object with empty fields.
            stringBuilder.Append("Wifi: " + (Wifi?.ToString() ?? "null") + ", ");
            // Lan gets the same null guard as Wifi, printing "null" when no LAN details were set.
            stringBuilder.Append("Lan: " + (Lan?.ToString() ?? "null") + ", ");
            // NetworkStatus is a bool and formats as True or False, defaulting to False when never
            // set.
            stringBuilder.Append($"NetworkStatus: {NetworkStatus}, ");
            stringBuilder.Append("Component: " + Component + ", ");
            stringBuilder.Append($"NewPC: {NewPC}, ");
            stringBuilder.Append("JobID: " + JobID);

            return stringBuilder.ToString();
        }
    }
}

namespace CdmMessages
{
    /// <summary>
    /// Defines the <see cref="WifiInfo" />
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class WifiInfo
    {
        /// <summary>
        /// Defines the _Type
        /// </summary>
        private string _Type;

        /// <summary>
        /// Defines the _WifiName
        /// </summary>
        private string _WifiName;

        /// <summary>
        /// Defines the _Authenticated
        /// </summary>
        private bool _Authenticated;

        /// <summary>
        /// Gets or sets the Type
        /// </summary>
        public string Type { get => _Type; set => _Type = value; }

        /// <summary>
        /// Gets or sets the WifiName
        /// </summary>
        public string WifiName { get => _WifiName; set => _WifiName = value; }

        /// <summary>
        /// Gets or sets a value indicating whether Authenticated
        /// </summary>
        public bool Authenticated { get => _Authenticated; set => _Authenticated = value; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Type and Authenticated are printed plainly; only the name is wrapped in delimiters.
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Type: " + Type + ", ");
            // The name sits between "<#" and "#>" so that leading or trailing spaces, or an empty
            // name, remain visible in the text, e.g. a name of " Home" prints as "<# Home#>".
            stringBuilder.Append("WifiName: <#" + WifiName + "#>, ");
            // Authenticated defaults to False when never set.
            stringBuilder.Append($"Authenticated: {Authenticated}");

            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Defines the <see cref="LanInfo" />
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class LanInfo
    {
        /// <summary>
        /// Defines the _Type
        /// </summary>
        private string _Type;

        /// <summary>
        /// Defines the _LanName
        /// </summary>
        private string _LanName;

        /// <summary>
        /// Gets or sets the LanName
        /// </summary>
        public string LanName { get => _LanName; set => _LanName = value; }

        /// <summary>
        /// Gets or sets the Type
        /// </summary>
        public string Type { get => _Type; set => _Type = value; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // LanName comes first here, unlike WifiInfo where Type leads.
            StringBuilder stringBuilder = new StringBuilder();
            // The same "<#" and "#>" delimiters as WifiName expose empty or space-padded LAN
            // names.
            stringBuilder.Append("LanName: <#" + LanName + "#>, ");
            // Type is the last field, so no separator follows it.
            stringBuilder.Append("Type: " + Type);

            return stringBuilder.ToString();
        }
    }
}
