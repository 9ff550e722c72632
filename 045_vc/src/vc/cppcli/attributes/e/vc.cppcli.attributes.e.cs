/*
 * Repeatable assembly-level attribute whose constructor accepts a name and stores nothing.
 */
using System;

namespace vc.cppcli.attributes.e
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string name)
        {
        }
    }
}
