/*
 * Repeatable assembly-level attribute carrying no data; the name parameter is ignored.
 */
using System;

namespace vc.cppcli.attributes.l
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal class CppInlineNamespaceAttribute : Attribute
    {
        public CppInlineNamespaceAttribute(string name)
        {
        }
    }
}
