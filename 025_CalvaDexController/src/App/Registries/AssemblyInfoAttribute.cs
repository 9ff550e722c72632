/*
 * Attribute whose constructor takes a string and keeps nothing from it.
 */
using System;

namespace App.Registries
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {
        }
    }
}
