using System;
using System.Collections.Generic;
using System.Management;

namespace pelveRex.Common.Client.Core
{
    /// <summary>
    /// Runs a WMI query and hands back its objects as a list. Where WMI cannot be queried (it is
    /// absent off Windows, and System.Management throws there) the result is empty, and callers
    /// go on with what an empty result gives them.
    /// </summary>
    public class CustomManagementObjectSearcher
    {
        private readonly string _scope;
        private readonly string _query;

        public CustomManagementObjectSearcher(string scope, string query)
        {
            _scope = scope;
            _query = query;
        }

        public List<ManagementObject> Get()
        {
            var results = new List<ManagementObject>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(_scope, _query))
                {
                    foreach (ManagementObject item in searcher.Get())
                    {
                        results.Add(item);
                    }
                }
            }
            catch (Exception)
            {
                results.Clear();
            }
            return results;
        }
    }
}
