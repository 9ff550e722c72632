/*
 * Keeps one IPeerSession in a static field that any code in the assembly can read or replace.
 */
namespace Migration
{
    internal sealed class ActiveHandlerHolder
    {
        internal static IPeerSession Handler;
    }
}
