/*
 * Gathers seven separate results into one object: battery, network, logged-in user, application
 * list, OS, locale and firewall. Its ToString joins each part's own text under a label. Every part
 * is independent and may be left null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace App.Markers
{
    [ExcludeFromCodeCoverage]
    public sealed class SystemInfo
    {
        /// <summary>
        /// Battery, OS and Locale are typed as CheckResultBase. Callers therefore see only the base
        /// members unless they cast.
        /// </summary>
        private CheckResultBase _battery;

        private ConnectivityResult _network;

        private LoggedInUser _userInfo;

        private ApplicationListResult _applicationsList;

        private CheckResultBase _os;

        private CheckResultBase _locale;

        /// <summary>
        /// The firewall slot reuses AntivirusResult. Its names print under that type's
        /// "ApplicationsList" label.
        /// </summary>
        private AntivirusResult _firewall;

        public SystemInfo()
        {
        }

        public CheckResultBase Battery
        {
            get { return _battery; }
            set { _battery = value; }
        }

        public ConnectivityResult Network
        {
            get { return _network; }
            set { _network = value; }
        }

        public LoggedInUser LoggedInUserInfo
        {
            get { return _userInfo; }
            set { _userInfo = value; }
        }

        public ApplicationListResult Applications
        {
            get { return _applicationsList; }
            set { _applicationsList = value; }
        }

        public CheckResultBase OS
        {
            get { return _os; }
            set { _os = value; }
        }

        public CheckResultBase Locale
        {
            get { return _locale; }
            set { _locale = value; }
        }

        public AntivirusResult Firewall
        {
            get { return _firewall; }
            set { _firewall = value; }
        }

        /// <summary>
        /// Each part prints as "Label: text", with "null" for an unset part. A SystemInfo with only
        /// Battery set prints the battery text followed by six "Label: null" entries. Nested
        /// results contain their own ", " separators, so the combined line cannot be split on
        /// commas to recover the parts.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("Battery: " + (Battery?.ToString() ?? "null") + ", ");
            sb.Append("Network: " + (Network?.ToString() ?? "null") + ", ");
            sb.Append("LoggedInUserInfo: " + (LoggedInUserInfo?.ToString() ?? "null") + ", ");
            sb.Append("Applications: " + (Applications?.ToString() ?? "null") + ", ");
            sb.Append("OS: " + (OS?.ToString() ?? "null") + ", ");
            sb.Append("Locale: " + (Locale?.ToString() ?? "null") + ", ");
            sb.Append("Firewall: " + (Firewall?.ToString() ?? "null"));
            return sb.ToString();
        }
    }
}
