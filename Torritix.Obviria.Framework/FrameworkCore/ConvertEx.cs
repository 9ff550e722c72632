using System;
using System.Globalization;
using System.Xml;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Converts a value (mostly text as written by XML) to the requested type, also for enums and
    /// nullable types.
    /// </summary>
    public static class ConvertEx
    {
        public static object ChangeType(object value, Type conversionType)
        {
            Type underlying = Nullable.GetUnderlyingType(conversionType);
            if (value == null)
                return conversionType.IsValueType && underlying == null ? Activator.CreateInstance(conversionType) : null;
            Type type = underlying ?? conversionType;
            if (type.IsInstanceOfType(value))
                return value;
            if (value is string text)
            {
                if (type.IsEnum)
                    return Enum.Parse(type, text);
                if (type == typeof(bool))
                    return XmlConvert.ToBoolean(text);
                if (type == typeof(DateTime))
                    return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
                if (type == typeof(float))
                    return XmlConvert.ToSingle(text);
                if (type == typeof(double))
                    return XmlConvert.ToDouble(text);
                if (type == typeof(TimeSpan))
                    return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type.IsEnum)
                return Enum.ToObject(type, value);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
