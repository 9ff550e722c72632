/*
 * Exposes one static list of ConnectionInfo entries that is shared across the assembly.
 */
using System.Collections.Generic;

namespace Migration
{
    internal sealed class PendingQueue
    {
        internal static System.Collections.Generic.List<ConnectionInfo> Entries;
    }
}
