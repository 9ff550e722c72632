/*
 * Defines the numeric codes that tag a tracking event: which subject produced it, what behavior
 * occurred, on which page, for what device product type, and a default app id. Every member has an
 * explicit value, and values are grouped into numeric ranges per product family, so adding members
 * elsewhere never shifts an existing number. The event record in SqliteHelper keeps subject,
 * action, page, product type and app id as plain int fields. Its duplicate lookup compares
 * subject, action, page and app id as numbers.
 */
using BusinessIntelligenceTransfer;
using Dapper;
using Microsoft.Data.Sqlite;
using System.IO.Compression;
using SQLitePCL;
using BusinessIntelligence.ProtoBuf;

namespace BusinessIntelligence.Collection
{
    /// <summary>
    /// Subjects fall into blocks: 1 to 5 for the standalone apps and services, 100 to 111 for the
    /// next family, and 1000 upward for the screen-module family, which steps by 10 from 1100 on
    /// and leaves gaps between entries.
    /// </summary>
    public enum BI_SUBJECTS
    {
        /// <summary>
        /// Zero is the default of any unassigned BI_SUBJECTS field or array slot, so a subject that
        /// was never set reads as UNKNOWN.
        /// </summary>
        UNKNOWN = 0,
        
        // Gift Box
        GIFTBOX_UWP = 1,
        GIFTBOX_SERVICE = 2,
        GIFTBOX_STORE_APP = 3,

        // Hello Face
        HELLO_API = 4,

        ALU_WIN32 = 5,

        // myBRIVERIA
        MYASUS_APPSTORE = 100,
        MYASUS_CUSTOMER_SUPPORT = 101,
        MYASUS_SWMGR_SERVICE = 102,
        MYASUS_ALU = 103,
        MYASUS_MAIN = 104,
        MYASUS_SYS_DIAGNOSIS = 105,
        MYASUS_OPTIMIZATION = 106,
        MYASUS_SETTING = 107,
        MYASUS_MESSAGE_CENTER = 108,
        MYASUS_ACCOUNT_CENTER = 109,
        MYASUS_TOTURIAL = 110,
        MYASUS_HELLO = 111,

        // Screenxpert
        SCREENXPERT_SCREENPAD = 1000,
        /// <summary>
        /// 1010 and 1020 sit inside the 1000 block but have no matching page range in BI_PAGES,
        /// unlike 1000 and the entries from 1100 on.
        /// </summary>
        SCREENXPERT_LIBRA = 1010,
        SCREENXPERT_PRECOG = 1020,
        SCREENXPERT_QUICKKEYS = 1100,
        SCREENXPERT_OFFICE_PPT = 1110,
        SCREENXPERT_OFFICE_WORD = 1120,
        SCREENXPERT_OFFICE_EXCEL = 1130,
        SCREENXPERT_HANDWRITTING = 1140,
        SCREENXPERT_NUMKEY = 1150,
        SCREENXPERT_BRIVERIA_BRIDGE = 1160,
        SCREENXPERT_BRIVERIA_FEATURE_SERVICE = 1170,
        SCREENXPERT_BRIVERIA_INITIAL_SERVICE = 1180

    }

    /// <summary>
    /// Values run from 0 to 23 with no gaps, so the next new value is 24; Enter and Exit variants
    /// exist for both pages and functions.
    /// </summary>
    public enum BI_BEHAVIOR
    {
        /// <summary>
        /// Zero is the default value of the type, so an unset behavior reads as Unknown.
        /// </summary>
        Unknown = 0,
        View = 1,
        Hover = 2,
        Click = 3,
        Download = 4,
        Launch = 5,
        Login = 6,
        Logout = 7,
        FirstLaunch = 8,
        Relaunch = 9,
        Suspending = 10,
        InstallSuccess = 11,
        Timing = 12,
        Exit = 13,
        UninstallUAP = 14,
        EnterPage = 15,
        ExitPage = 16,
        EnterFunc = 17,
        ExitFunc = 18,
        ErrorLog = 19,
        InfoLog = 20,
        Uninstall = 21,
        Active = 22,
        Set = 23
    }

    /// <summary>
    /// Pages for the screen-module family start at ten times their subject value: subject 1000 owns
    /// the 10000 block, subject 1100 owns 11000 to 11007, and subject 1130 owns 11300 to 11305. The
    /// lower ranges (1 to 10, then 150 upward) follow no such rule and are mostly grouped by
    /// hundreds per feature area.
    /// </summary>
    public enum BI_PAGES
    {
        UNKNOWN = 0,

        // Gift Box
        OOBE_API = 1,
        STORE_HOMEPAGE = 2,
        CAROUSEL = 3,
        EXCLUSIVES = 4,
        APP_COLLECTIONS = 5,
        APP_SUBPAGE = 6,
        SETTING_PAGE = 7,
        SEARCH_PAGE = 8,
        ACCOUNT = 9,
        HISTORY = 10,

        // myBRIVERIA
        MYASUS_APPSTORE_HOME = 150,
        MYASUS_APPSTORE_CAROUSEL_AREA = 151,
        MYASUS_APPSTORE_EXCLUSIVES_AREA = 152,
        MYASUS_APPSTORE_APP_DETAIL = 153,
        MYASUS_APPSTORE_SEARCH = 154,
        MYASUS_APPSTORE_APP_HISTORY = 155,

        MyBRIVERIA_CUSTOMER_SUPPORT_MAIN = 201,
        MYASUS_CUSTOMER_CONTACTASUS = 202,
        MYASUS_CUSTOMER_REPAIR_SERVICE = 203,

        MYASUS_SWMGER_SERVICE_WU = 300,
        MYASUS_SWMGER_SERVICE_GB = 301,
        MYASUS_SWMGER_SERVICE_ALU = 302,

        MYASUS_ALU_PACKAGE_UPDATE = 401,
        MYASUS_ALU_PACKAGE_AVAILABLE_AREA = 402,
        MYASUS_ALU_PACKAGE_HISTORY_AREA = 403,
        MYASUS_ALU_DRIVER_UPDATE = 451,
        MYASUS_ALU_DRIVER_AVAILABLE_AREA = 452,
        MYASUS_ALU_DRIVER_HISTORY_AREA = 453,
        MYASUS_ALU_NO_UPDATE_AND_LOG = 481,

        MYASUS_MAIN = 501,

        MYASUS_SYS_DIAGNOSIS_MAIN = 601,
        MYASUS_SYS_DIAGNOSIS_REPORT = 602,
        MYASUS_SYS_DIAGNOSIS_FINSH = 603,

        MYASUS_HARDWARE_MAIN = 700,

        MYASUS_OPTIMIZATION_HW_SETTINGS = 701,

        MYASUS_SETTINGS = 800,
        MYASUS_SETTING_GENERAL = 801,
        MYASUS_SETTING_ABOUT = 802,

        MYASUS_MESSAGE_NEWS = 901,

        MYASUS_MEMBER_CENTER_ACCOUNT = 1001,
        MYASUS_MEMBER_CENTER_PRODUCT = 1002,

        MYASUS_TOTURIAL_MAIN = 1101,

        MYASUS_HELLO = 1200,
        MYASUS_HELLO_COMPLETE = 1201,
        MYASUS_HELLO_INCOMPLETE = 1202,

        // Screenxpert -----------------
        // ScreenPad Module
        SCREENXPERT_SCREENPAD_NAVIGATION_HANDLE = 10000,
        SCREENXPERT_SCREENPAD_BRIGHTNESS_MODULE = 10001,
        SCREENXPERT_SCREENPAD_NAVIGATION_SETTINGS = 10002,
        SCREENXPERT_SCREENPAD_WALLPAPER_MODULE = 10003,

        SCREENXPERT_SCREENPAD_LAUNCHER_PIN_UNPIN_MODULE = 10010,
        SCREENXPERT_SCREENPAD_TASKVIEW_MODULE = 10011,
        SCREENXPERT_SCREENPAD_WINDOWMOVER_MODULE = 10012,
        SCREENXPERT_SCREENPAD_MODESWITCH_MODULE = 10013,

        /// <summary>
        /// The 10050 sub-range holds the entries named as service events, apart from the module
        /// entries at 10000 to 10013.
        /// </summary>
        SCREENXPERT_SCREENPAD_SERVICE_RESUME_REBOOT = 10050,
        SCREENXPERT_SCREENPAD_SERVICE_F6 = 10051,
        SCREENXPERT_SCREENPAD_SERVICE_MONITOR = 10052,

        // Quick Keys Module
        SCREENXPERT_QUICKKEYS_LAUNCHAPP = 11000,
        SCREENXPERT_QUICKKEYS_GROUP_USE = 11001,
        SCREENXPERT_QUICKKEYS_GROUP_KEY_EDIT = 11002,
        SCREENXPERT_QUICKKEYS_GROUP_ADD_KEY_EDIT = 11003,
        SCREENXPERT_QUICKKEYS_GROUP_MODIFY_KEY_EDIT = 11004,
        SCREENXPERT_QUICKKEYS_LINK_AND_UNLINK_APP = 11005,
        SCREENXPERT_QUICKKEYS_GROUP_LIST = 11006,
        SCREENXPERT_QUICKKEYS_ERROR_LOG = 11007,

        // PPT Module
        SCREENXPERT_OFFICE_PPT_MAIN = 11100,
        SCREENXPERT_OFFICE_PPT_NAVIGATION = 11101,
        SCREENXPERT_OFFICE_PPT_FUNC_NORMAL = 11102,
        SCREENXPERT_OFFICE_PPT_FUNC_PICTURE = 11103,
        SCREENXPERT_OFFICE_PPT_EXCEPTION = 11104,

        // Word Module
        SCREENXPERT_OFFICE_WORD_MAIN = 11200,
        SCREENXPERT_OFFICE_WORD_NAVIGATION = 11201,
        SCREENXPERT_OFFICE_WORD_FUNC_HOME = 11202,
        SCREENXPERT_OFFICE_WORD_FUNC_INSERT = 11203,
        SCREENXPERT_OFFICE_WORD_FUNC_VIEW = 11204,
        SCREENXPERT_OFFICE_WORD_FUNC_PICTURE = 11205,
        SCREENXPERT_OFFICE_WORD_EXCEPTION = 11206,

        //Excel Module
        SCREENXPERT_OFFICE_EXCEL_MAIN = 11300,
        SCREENXPERT_OFFICE_EXCEL_NAVIGATION = 11301,
        SCREENXPERT_OFFICE_EXCEL_FUNC_HOME = 11302,
        SCREENXPERT_OFFICE_EXCEL_FUNC_FORMULA = 11303,
        SCREENXPERT_OFFICE_EXCEL_FUNC_FREEZE = 11304,
        SCREENXPERT_OFFICE_EXCEL_EXCEPTION = 11305,

        // Handwriting
        SCREENXPERT_HANDWRITING_LANG_SET_START = 11400,
        SCREENXPERT_HANDWRITING_MAIN = 11401,
        SCREENXPERT_HANDWRITING_LANG_SET = 11402,
        SCREENXPERT_HANDWRITING_ERROR_LOG = 11403,

        // NumPad
        SCREENXPERT_NUMBERPAD = 11500,

        //BRIVERIABridge
        SCREENXPERT_ASUSBRIDGE_BRIDGE_SERVICE = 11600,

        // Feature Service
        SCREENXPERT_BRIVERIA_FEATURESERVICE_ERROR_LOG = 11700,

        SCREENXPERT_BRIVERIA_INITIAL_SERVICE = 11800,
    }

    /// <summary>
    /// Values are sparse (3, 10, 13, 30, 31, 32); any int still casts to this type without error,
    /// so only Enum.IsDefined tells a known product type from an unknown one.
    /// </summary>
    public enum BITrackingProductTypes
    {
        PRODUCT_TYPE_UNKNOWN = 0,
        PRODUCT_TYPE_DESKTOP = 3,                                     // Desktop
        PRODUCT_TYPE_NOTEBOOK = 10,                                   // Noteboook
        PRODUCT_TYPE_ALL_IN_ONE = 13,                                 // All-In-One
        PRODUCT_TYPE_TABLET = 30,                                     // Tablet
        PRODUCT_TYPE_CONVERTIBLE = 31,                                // Hybrid, Convertible 2 in 1
        PRODUCT_TYPE_DETACHABLE = 32,                                 // Detachable 2 in 1
    }

    /// <summary>
    /// There is no zero member, so default(DEFAULT_APPID) is 0 and matches neither named id.
    /// </summary>
    public enum DEFAULT_APPID
    {
        MyBRIVERIA = 3,
        General = 5
    }

}
