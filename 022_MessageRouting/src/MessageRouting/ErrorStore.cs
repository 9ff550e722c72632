/*
 * Keeps one process-wide exception in a static field; each assignment overwrites the previous one.
 */
using System;

namespace MessageRouting
{
    internal sealed class ErrorStore
    {
        internal static System.Exception LastError;
    }
}
