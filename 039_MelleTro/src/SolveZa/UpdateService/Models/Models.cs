/*
 * Status and result codes for the update service's scan, install and reboot commands.
 */
using SolveZa.DiagnosisService;
using System;
using Action = SolveZa.DiagnosisService.Action;

namespace SolveZa.UpdateService.Models
{
    public enum UpdateServiceStatus
    {
        ASCINOTFOUND = 0,
        SERVICENOTAVAILABLE = 1,
        AVAILABLE = 2,
        NOTSUPPORT = 3,
        SERVICENEEDUPDATE = 4
    }

    public enum ScanStatus
    {
        NOSCANDATA = 0,
        SCANNING = 1,
        SCANCOMPLETE = 2,
        FAILED_DEPRECATED = 3,
        FAILED_INTERNETISSUE = 4,
        FAILED_SERVICENOTFOUND = 5,
        FAILED_NOTAVAILABLE = 6,
        FAILED_SERVICENEEDUPDATE = 7,
        FAILED_SERVICENOTSUPPORT = 8
    }

    /// <summary>
    /// Shares names with DEF_RESULT_STATE but not numbers: WAITING is 1 here and 0 there, and
    /// NOTFOUND exists only here. Converting between them must map names, not cast.
    /// </summary>
    public enum InstallStatus
    {
        NOTFOUND = 0,
        WAITING = 1,     //for wait update list
        UPDATING = 2,
        INSTALLED = 3,
        REBOOT = 4,
        FAIL = 5
    }

    public enum StartScanCmdResult
    {
        SUCCESS = 0,
        REJECT_SCANNING = 1,
        REJECT_INSTALLING = 2,
        REJECT_NEEDREBOOT = 3,
        REJECT_INVALIDREQUEST = 4
    }

    public enum StartInstallCmdResult
    {
        SUCCESS = 0,
        REJECT_NOSCANDATA = 1,
        REJECT_SCANNING = 2,
        REJECT_INSTALLING = 3,
        REJECT_INVALIDREQUEST = 4
    }

    public enum StartRebootCmdResult
    {
        SUCCESS = 0,
        REJECT_NONEED = 1,
        REJECT_INSTALLING = 2
    }
    /// <summary>
    /// Values are hexadecimal: 0x00000001 is 1 and 0x00000010 is 16.
    /// </summary>
    public enum DEF_ERROR
    {
        SUCCESS = 0x00000001,
        NO_MORE_UPDATE = 0x00000010
    }
    public enum DEF_RESULT_STATE
    {
        WAITING = 0,        //for wait update list
        UPDATING = 1,
        INSTALLED = 2,
        FAILED = 3,
        REBOOT = 4
    }

    /// <summary>
    /// No explicit values, so website is 0 and domain is 1; the same holds for CN and Global below.
    /// </summary>
    public enum StartScanParams
    {
        website,
        domain
    }

    public enum StartScanDomainParams
    {
        CN,
        Global
    }
}
