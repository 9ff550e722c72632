/*
 * Assembly-wide static slot for a drive array, null until some code assigns it.
 */
namespace Migration
{
    internal sealed class DriveListHolder
    {
        
        internal static System.IO.DriveInfo[] Drives;
    }
}
