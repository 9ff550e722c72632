namespace Migration
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Management;

    /// <summary>The enabled local user accounts of this PC (WMI Win32_UserAccount).</summary>
    public static class UserAccountQuery
    {
        public static List<ManagementObject> GetLocalAccounts()
        {
            using (var searcher = new ManagementObjectSearcher("Select * from Win32_UserAccount where LocalAccount=True AND Disabled=false"))
            {
                return searcher.Get().Cast<ManagementObject>().ToList();
            }
        }
    }
}
