using System;

namespace Shared
{
    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyInfoAttribute"/> class.
        /// </summary>
        /// <param name="str">The string.</param>
        public AssemblyInfoAttribute(string str)
        { }

    }//End Class - AssemblyInfoAttribute
}// End Namespace - Shared
