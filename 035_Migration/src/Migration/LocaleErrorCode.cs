/*
 * Codes start at 2485 and each later member adds one, so Unknown is 2493.
 */
namespace Migration
{
    public enum LocaleErrorCode : int
    {
        Timeout = 2485,
        Unauthorized,
        NotFound,
        Conflict,
        Throttled,
        Unavailable,
        Malformed,
        Expired,
        Unknown,
    }
}
