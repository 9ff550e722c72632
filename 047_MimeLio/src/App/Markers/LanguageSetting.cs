/*
 * Holds a language name and a type as two strings, and formats them for display.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Newtonsoft.Json;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class LanguageSetting
    {
        /// <summary>
        /// Both fields start as empty strings rather than null. An unset setting therefore prints
        /// "LanName: &lt;##&gt;, Type: ".
        /// </summary>
        private string _lanName = "";

        private string _type = "";

        public LanguageSetting()
        {
        }

        public string LanName
        {
            get { return _lanName; }
            set { _lanName = value; }
        }

        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Wrapping the name in <# and #> shows where it starts and ends. An empty name or
            // surrounding spaces stay visible.
            sb.Append("LanName: <#" + LanName + "#>, ");
            sb.Append("Type: " + Type);
            return sb.ToString();
        }
    }
}
