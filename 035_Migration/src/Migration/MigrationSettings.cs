using CdmMessaging.Network.Out;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Management;

namespace Migration
{
    /// <summary>
    /// Every member is static, so one instance of this state is shared by the whole process and by
    /// any threads it runs. Apart from DuplicatePerDrivePermutations, the collections here are
    /// plain types with no locking.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class MigrationSettings
    {
        private static readonly ILogger logger = LogManager.Instance.GetLogger(StringHolder.Text);
        /// <summary>
        ///Device Identifier specific to Old PC
        /// </summary>
        private static string _deviceIdentifier;
        public static string DeviceIdentifier { get => _deviceIdentifier; set => _deviceIdentifier = value; }

        /// <summary>
        /// Control channel details specific to user
        /// </summary>
        private static IPeerConnection _controlChannel;
        public static IPeerConnection ControlChannel { get => _controlChannel; set => _controlChannel = value; }

        /// <summary>
        /// Shared Secret generated after pairing the user with Pass Code
        /// </summary>
        private static string _sharedSecret;
        public static string SharedSecret { get => _sharedSecret; set => _sharedSecret = value; }


        /// <summary>
        /// Actual drive availability and its mapping in a collection
        /// </summary>
        private static List<DriveMap> _driveMapping;
        public static List<DriveMap> DriveMapping { get => _driveMapping; set => _driveMapping = value; }

        /// <summary>
        /// Finally old pc and new pc useraccounts holding mappings and selected users
        /// </summary>
        private static List<UserProfile> _oldPCUserAccounts;
        public static List<UserProfile> OldPCUserAccounts { get => _oldPCUserAccounts; set => _oldPCUserAccounts = value; }

        private static List<UserProfile> _newPCUserAccounts;
        public static List<UserProfile> NewPCUserAccounts { get => _newPCUserAccounts; set => _newPCUserAccounts = value; }

        /// <summary>
        /// Level 1 content files and folders stored in a dictionary against drive as key
        /// </summary>
        private static Dictionary<string, List<FileRecord>> _drivesLevel1Contents;
        public static Dictionary<string, List<FileRecord>> DrivesLevel1Contents { get => _drivesLevel1Contents; set => _drivesLevel1Contents = value; }

        /// <summary>
        /// Level 1 content files and folders BEING COPIES mapping 0,1,2 representing Pending, In Progress, Copied against drive as key
        /// </summary>
        private static Dictionary<string, List<CopyRecord>> _driveContentsCopyStatus;
        public static Dictionary<string, List<CopyRecord>> DriveContentsCopyStatus { get => _driveContentsCopyStatus; set => _driveContentsCopyStatus = value; }

        /// <summary>
        /// Settings selected by the user for migration if Both drive Files And Settings is selected
        /// </summary>
        private static List<string> _selectedSettings;
        public static List<string> SelectedSettings { get => _selectedSettings; set => _selectedSettings = value; }

        private static bool _isSettingsMigrationSelected;
        public static bool IsSettingsMigrationSelected { get => _isSettingsMigrationSelected; set => _isSettingsMigrationSelected = value; }

        private static string _oldPCDriveRoot;
        public static string OldPCDriveRoot
        {
            get => _oldPCDriveRoot;
            set
            {
                // The field is stored before the existence check, so the new value is kept even if
                // the access-rights call that follows throws.
                _oldPCDriveRoot = value;
                // An empty value clears the root (the file channel's clean-up between sessions).
                if (!string.IsNullOrEmpty(_oldPCDriveRoot) && !Directory.Exists(_oldPCDriveRoot))
                {
                    // A missing root is not created here; only the first character of the value is
                    // passed on.
                    DirectoryAclSetup.AddDirectoryAcl(_oldPCDriveRoot[0].ToString());
                    logger.Debug(typeof(MigrationSettings), "OldPCLoggedInUserHomeLocation Is Not Set/Earliest Lets Create It To avoid usage in Directory.Exist() !" + "\n");
                }
            }
        }

        /// <summary>
        /// Old pc home location based on which the settings migration would be carried out as well few driveCopy operations like download,desktop and documents are based of This
        /// </summary>
        private static string _oldPCLoggedInUserHomeLocation;
        public static string OldPCLoggedInUserHomeLocation { get => _oldPCLoggedInUserHomeLocation; set => _oldPCLoggedInUserHomeLocation = value; }

        /// <summary>
        /// Drive letter specific to Old PC
        /// </summary>
        private static string _oldPCOSDriveLetter;
        public static string OldPCOSDriveLetter { get => _oldPCOSDriveLetter; set => _oldPCOSDriveLetter = value; }
        /// <summary>
        /// Set separately from OldPCOSDriveLetter; nothing in this class keeps the two consistent.
        /// </summary>
        private static char _oldPCOSDriveLetterChar;
        public static char OldPCOSDriveLetterChar { get => _oldPCOSDriveLetterChar; set => _oldPCOSDriveLetterChar = value; }


        private static string _newPCDriveRoot;
        public static string NewPCDriveRoot
        {
            get => _newPCDriveRoot;
            set
            {
                _newPCDriveRoot = value;
                // Null clears the root without touching access rights, so resetting the session is
                // allowed here but not through OldPCDriveRoot.
                if (_newPCDriveRoot != null)
                {
                    // Unlike the old PC root, rights are set on every non-null assignment, whether
                    // or not the path exists. An empty string still reaches the index and throws.
                    DirectoryAclSetup.AddDirectoryAcl(_newPCDriveRoot[0].ToString());
                    logger.Debug(typeof(MigrationSettings), "NewPCDriveRoot Is Set" + "\n");
                }
            }
        }

        /// <summary>
        /// Drive letter specific to New PC
        /// </summary>
        private static string _newPCOSDriveLetter;
        public static string NewPCOSDriveLetter { get => _newPCOSDriveLetter; set => _newPCOSDriveLetter = value; }

        /// <summary>
        /// Set separately from NewPCOSDriveLetter; nothing in this class keeps the two consistent.
        /// </summary>
        private static char _newPCOSDriveLetterChar;
        public static char NewPCOSDriveLetterChar { get => _newPCOSDriveLetterChar; set => _newPCOSDriveLetterChar = value; }

        /// <summary>
        /// Special Folders like Music Pictures And Videos Which belongs to CurrentLoggedinUserNtUser.dat
        /// </summary>
        private static List<string> _ntUserExclusions;
        public static List<string> NtUserExclusions { get => _ntUserExclusions; set => _ntUserExclusions = value; }

        /// <summary>
        /// The only collection here that starts non-null, and a HashSet, so adding the same
        /// location twice keeps a single entry.
        /// </summary>
        private static HashSet<string> _oldPCAntivirusQuarantineLocation = new HashSet<string>();
        public static HashSet<string> OldPCAntivirusQuarantineLocation { get => _oldPCAntivirusQuarantineLocation; set => _oldPCAntivirusQuarantineLocation = value; }

        /// <summary>
        /// Begins as Connecting, not as a disconnected state, before any connection attempt is
        /// made.
        /// </summary>
        public static ConnectionState fileMigrationState { get; set; } = ConnectionState.Connecting;

        private static List<PathEntry> _driveSpecificExclusions;
        /// <summary>
        /// Exclusions collection on a drive/User Location Basis
        /// </summary>
        public static List<PathEntry> DriveSpecificExclusions { get => _driveSpecificExclusions; set => _driveSpecificExclusions = value; }

        /// <summary>
        /// Data After Pairing From CDM
        /// </summary>
        private static string _currentLoggedinUserSID;
        public static string CurrentLoggedinUserSID { get => _currentLoggedinUserSID; set => _currentLoggedinUserSID = value; }

        private static string _currentLoggedinUserName;
        public static string CurrentLoggedinUserName { get => _currentLoggedinUserName; set => _currentLoggedinUserName = value; }

        private static string _CurrentLoggedinUserDisplayName;
        public static string CurrentLoggedinUserDisplayName { get => _CurrentLoggedinUserDisplayName; set => _CurrentLoggedinUserDisplayName = value; }

        /// <summary>
        /// List Of User Accounts For Permutations
        /// </summary>
        private static List<ManagementObject> _userAccountObjectResult = new List<ManagementObject>();
        public static List<ManagementObject> UserAccountObjectResult { get => _userAccountObjectResult; set => _userAccountObjectResult = value; }

        /// <summary>
        /// List Of User Profiles For Permutations
        /// </summary>
        private static List<ManagementObject> _userProfileObjectResult = new List<ManagementObject>();
        public static List<ManagementObject> UserProfileObjectResult { get => _userProfileObjectResult; set => _userProfileObjectResult = value; }

        /// <summary>
        /// Keyed by Guid, so the same pair of strings can be stored more than once under different
        /// keys. ConcurrentDictionary permits adds from several threads without a lock, unlike the
        /// plain lists and dictionaries elsewhere in this class.
        /// </summary>
        private static ConcurrentDictionary<Guid, Tuple<Tuple<string ,string>, long>> _duplicatePerDrivePermutations = new ConcurrentDictionary<Guid, Tuple<Tuple<string,string>, long>>();
        public static ConcurrentDictionary<Guid, Tuple<Tuple<string, string>, long>> DuplicatePerDrivePermutations { get => _duplicatePerDrivePermutations; set => _duplicatePerDrivePermutations = value; }

        private static FirewallRuleSetting[] _firewallConnectionDetails;
        public static FirewallRuleSetting[] FirewallConnectionDetails { get => _firewallConnectionDetails; set => _firewallConnectionDetails = value; }

        /// <summary>
        /// Browser Whitelist Check
        /// </summary>
        public static bool IsChromeInstalledOldPC { get; set; } = true;
        public static bool IsFireFoxInstalledOldPC { get; set; } = true;

        /// <summary>
        /// Settings Migration if All User check unchecked or Drive Contents And Settings is selected
        /// </summary>
        public static bool SettingsMigrationEnded { get; set; } = false;


        /// <summary>
        /// To System Folders Specific To High Level Which Would Be Excluded from the migration of Home Location to Home Location
        /// </summary>
        private static List<string> _userHomeLocationSystemExclusions = new List<string>();
        public static List<string> UserHomeLocationSystemExclusions { get => _userHomeLocationSystemExclusions; set => _userHomeLocationSystemExclusions = value; }

        public static bool StopSentFromNewPC { get; set; } = false;
        /// <summary>
        /// Once set, no further Stop message is sent to the new PC until this is cleared again.
        /// </summary>
        public static bool MigrationStopSent { get; set; } = false; // This is used to discard sent of a Stop Message to new Pc, if it has been send prior.
        //Property to Hold if there is a networkDisconnect or Laptop/PC went to sleep, we have to reSend Our Device Summary after Connecting again.
        public static bool isReconnecting { get; set; } = false;

        /// <summary>
        /// Used in Bringer to Store Installed Antivirus SoftWare Detected in CheckAntivirusQuarantineLocations();
        /// </summary>
        private static List<string> _antivirusList;
        public static List<string> AntivirusList { get => _antivirusList; set => _antivirusList = value; }

        /// <summary>
        /// Network details, Used in CheckNetwork
        /// </summary>
        private static Status _networkDetails;
        public static Status NetworkDetails { get => _networkDetails; set => _networkDetails = value; }

        /// <summary>
        /// Confirmation if New Pc Has Shared Secret Returned.
        /// </summary>
        private static bool _pairingConfirmed = false;
        public static bool PairingConfirmed { get => _pairingConfirmed; set => _pairingConfirmed = value; }

        /// <summary>
        /// This property prevents Whitelisting being carried out in every firewall whitelisting module call
        /// </summary>
        public static bool isAlreadyWhiteListed { get; set; } = false;
    }
}
