/*
 * Lists connection lifecycle states; Idle is 0, so an unset or default value reads as Idle.
 */
namespace Migration
{
    public enum ConnectionState : int
    {
        Idle = 0,
        Connecting,
        Connected,
        Draining,
        Faulted,
    }
}
