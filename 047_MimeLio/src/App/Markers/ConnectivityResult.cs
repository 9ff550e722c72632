/*
 * Holds the outcome of a connectivity check, including a nested WifiStatus and LanguageSetting,
 * and renders all five properties as one comma-separated line.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class ConnectivityResult
    {
        public Boolean          Success     { get; set; }
        public String           Details     { get; set; }
        public Int32            FailureCode { get; set; }
        public WifiStatus       Wifi        { get; set; }
        public LanguageSetting  Lan         { get; set; }
        
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();

            builder.Append($"Success: {Success}, ");
            builder.Append($"Details: {Details}, ");
            builder.Append($"FailureCode: {FailureCode}, ");
            // A null nested object prints as the word null, while a null Details prints as nothing
            // because interpolation turns null into an empty string.
            builder.Append($"Wifi: {Wifi?.ToString() ?? "null"}, ");
            builder.Append($"Lan: {Lan?.ToString() ?? "null"}");
                        
            return builder.ToString();
        }
    }
}
