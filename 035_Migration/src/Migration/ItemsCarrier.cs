/*
 * Assembly-wide static slot sharing one FileRecord, null until some code assigns it.
 */
namespace Migration
{
    internal sealed class ItemsCarrier
    {
        
        internal static Migration.FileRecord Items;
    }
}
