/*
 * Declares a marker attribute, allowed once per method and inherited by overrides.
 */
using System;
using IxviDex;

namespace MessageRouting
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class NotifiableAttribute : Attribute
    {
        
    }
}
