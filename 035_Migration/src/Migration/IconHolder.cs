/*
 * Keeps one System.Drawing.Bitmap in a static field that is shared across the assembly.
 */
namespace Migration
{
    internal sealed class IconHolder
    {
        internal static System.Drawing.Bitmap Icon;
    }
}
