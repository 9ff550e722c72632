/*
 * Defines a sealed class that holds no state and whose constructor does nothing.
 */
namespace Migration
{
    public sealed class NoOpMarker
    {
        public NoOpMarker()
        {
        }
    }
}
