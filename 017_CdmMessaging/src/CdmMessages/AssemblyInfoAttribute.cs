/*
 * Declares an attribute whose constructor accepts a string and discards it.
 */
using System;

namespace CdmMessages
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
