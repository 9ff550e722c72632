/*
 * Holds one exception in a static field that is shared across the assembly.
 */
using System;

namespace Migration
{
    internal sealed class ErrorHolder2
    {
        internal static System.Exception LastError;
    }
}
