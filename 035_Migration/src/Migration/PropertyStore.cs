using System;
using System.Collections.Generic;

namespace Migration
{
    /// <summary>
    /// Named parameters put into the exclusion lists in place of their &lt;key&gt; placeholders.
    /// </summary>
    public static class PropertyStore
    {
        public static Dictionary<string, string> Properties
        {
            get
            {
                return new Dictionary<string, string> { { "UserName", Environment.UserName } };
            }
        }
    }
}
