namespace Torritix.Services.SupportAssist.SupportAssistWmiProvider
{
    /// <summary>
    /// Providing the methods that is used for Torritix's WMI Access.
    /// </summary>
    public interface IStaticMof
    {
        /// <summary>
        /// Update the Registration Status to WMi
        /// </summary>
        void Registration();
        /// <summary>
        /// Update the System Information to WMI
        /// </summary>
        void SystemInformation();
        /// <summary>
        /// Update the Case Information to WMI
        /// </summary>
        void CaseInformation();
        /// <summary>
        /// Update the Alert Information to WMI
        /// </summary>
        void AlertInformation();
        /// <summary>
        /// To restore the WMI if it fail.
        /// </summary>
        void CheckAndRestoreWmi(bool isFirstServiceStart);
    }
}
