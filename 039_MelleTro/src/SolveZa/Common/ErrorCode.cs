/*
 * Numeric codes for service availability, signature checks, request outcomes, response status and
 * request source; each member has an explicit value, so the numbers stay fixed if members are
 * reordered.
 */
namespace SolveZa.Common
{
    public enum ServiceErrorCode
    {
        Available = 0,
        NotSupport = 1,
        NotSupport_Smode = 2,
        NotSupport_AutoInstall = 3,
        AsciNotFound = 4,
        ServiceNotAvailable = 5,
        ServiceNeedUpdate = 6
    }

    public enum SignatureErrorCode
    {
        Pass = 0,
        Expired = 1,
        Invalid = 2
    }

    /// <summary>
    /// Combines signature and service outcomes under different numbers, e.g.
    /// ServiceErrorCode.NotSupport is 1 but NOTSUPPORT here is 3, so converting needs a mapping,
    /// not a cast.
    /// </summary>
    public enum RequestErrorCode
    {
        SUCCESS = 0,
        SIGNATUREEXPIRED = 1,
        SIGNATUREINVALID = 2,
        NOTSUPPORT = 3,
        NOTSUPPORTSMODE = 4,
        NOTSUPPORTAUTOINSTALL = 5,
        ASCINOTFOUND = 6,
        SERVICENOTAVAILABLE = 7,
        SERVICENEEDUPDATE = 8
    }
     
    public enum ResponseStatus
    {
        SUCCESS = 0,
        FAIL = 1
    }

    public enum SupportedSrc
    {
        web = 0
    }
}
