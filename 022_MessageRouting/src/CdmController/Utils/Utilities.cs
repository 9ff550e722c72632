using System;
using System.Globalization;

namespace CdmController.Utils
{
    /// <summary>Helpers of the CDM validators.</summary>
    public static class Utilities
    {
        /// <summary>Text of a scalar message value; null for a missing or nested value.</summary>
        public static string GetStringValue(object value)
        {
            if (value == null || value is System.Collections.IDictionary)
            {
                return null;
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
