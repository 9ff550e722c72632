/*
 * Names integer codes 1 to 3 for removable, network and fixed drives; no member has the value
 * zero, so a default-initialized value matches none of them.
 */
namespace MimeLio.Common
{
    public enum PCDriveType: int
    {
        Removable = 1 ,
        Network = 2 ,
        Fixed = 3 ,
    }
}
