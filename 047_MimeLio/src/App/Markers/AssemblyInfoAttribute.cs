/*
 * Attribute that takes one string argument, which the constructor ignores and never stores.
 */
using System;

namespace App.Markers
{
    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
