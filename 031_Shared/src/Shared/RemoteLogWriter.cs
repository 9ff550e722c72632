namespace Shared
{
    using System;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Masks a log text before it goes to an uploadable (masked) log. The log calls mark values
    /// two ways: &lt;!value!&gt; for a private value (a path, a name), which is replaced by a mask,
    /// and &lt;#value#&gt; for a plain value (an id, a count), which is kept without its marks.
    /// </summary>
    public sealed class RemoteLogWriter : IDisposable
    {
        public const string Mask = "*****";

        private static readonly Regex PrivateValue = new Regex("<!(.*?)!>", RegexOptions.Singleline);

        private static readonly Regex PlainValue = new Regex("<#(.*?)#>", RegexOptions.Singleline);

        /// <summary>
        /// isGetValueCalled tells whether a private value was masked.
        /// </summary>
        public string FormatRemote(string message, out bool isGetValueCalled)
        {
            isGetValueCalled = PrivateValue.IsMatch(message);
            string masked = PrivateValue.Replace(message, Mask);
            return PlainValue.Replace(masked, "$1");
        }

        public void Dispose()
        {
        }
    }
}
