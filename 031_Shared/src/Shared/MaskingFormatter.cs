/*
 * A format provider that answers only ICustomFormatter requests with itself. Its formatter ignores
 * the format string and keeps only string arguments.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    public sealed class MaskingFormatter : IFormatProvider, ICustomFormatter
    {
        public MaskingFormatter()
        {
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            var toStringValue = arg as string;
            if(toStringValue != null)
            {
                if (toStringValue.IsNotNullAndNotEmpty())
                {
                    return toStringValue;
                }
            }

            // Every argument that is not a string reaches here, so an int 42 formats as an empty
            // string.
            return string.Empty;
 
        }
        
        public object GetFormat(Type formatType)
        {
            // Returns itself only when asked for a custom formatter; every other format type
            // gets null.
            if (typeof(ICustomFormatter).Equals(formatType))
            {
                return this;
            }

            return null;
        }
    }
}
