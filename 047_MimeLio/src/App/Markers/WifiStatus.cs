/*
 * Describes a Wi-Fi connection as plain settable values and formats them as one line of text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class WifiStatus
    {
        public String   Type            { get; set; } = "";
        public String   WifiName        { get; set; } = "";
        public Boolean  Authenticated   { get; set; }
        
        
        public override String ToString()
        {
            StringBuilder       builder = new StringBuilder();

            builder.Append($"Type: {Type}, ");
            // The <# #> markers show the name's exact bounds, so an empty name appears as <##> and
            // trailing spaces stand out.
            builder.Append($"WifiName: <#{WifiName}#>, ");
            builder.Append($"Authenticated: {Authenticated}");
            
            return builder.ToString();
        }
    }
}
