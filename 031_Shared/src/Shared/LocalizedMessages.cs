/*
 * Looks up a message template by code and fills its placeholders with the arguments, using
 * invariant-culture formatting.
 */
namespace Shared
{
    using System.Globalization;

    public static class LocalizedMessages
    {
        public static string FormatMessage(int messageCode, params string[] arguments)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                ErrorCodeRegistry.GetMessage(messageCode),
                arguments);
        }
    }
}
