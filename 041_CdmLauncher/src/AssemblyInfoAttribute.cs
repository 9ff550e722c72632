/*
 * Declares an attribute whose constructor takes one string and keeps nothing.
 */
using System;

namespace CdmLauncher
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
