/*
 * Names six int-backed states, numbered from None (0) to Expired (5).
 */
namespace Migration
{
    public enum MemberState : int
    {
        None = 0,
        Ready = 1,
        Busy = 2,
        Closed = 3,
        Failed = 4,
        Expired = 5,
    }
}
