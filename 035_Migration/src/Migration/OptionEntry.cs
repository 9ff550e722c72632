using System.Diagnostics.CodeAnalysis;

namespace Migration
{
    /// <summary>
    /// Class to wrap around settings keys and values
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class OptionEntry
    {
        /// <summary>
        /// Both fields stay null until set, as nothing in this class gives them a value or checks
        /// what is assigned.
        /// </summary>
        private string m_sOption;
        private string m_sValue;

        /// <summary>
        /// Setting key
        /// </summary>
        public string Option
        {
            get { return m_sOption; }
            set { m_sOption = value; }
        }

        /// <summary>
        /// Setting value
        /// </summary>
        public string Value
        {
            get { return m_sValue; }
            set { m_sValue = value; }
        }
    }
}
