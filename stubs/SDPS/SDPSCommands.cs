// Stand-in for the SDPS feature-request service client (a vendor web service that is not in the tree).
// No feature request is ever sent here, so there is none to cancel.
namespace SDPS
{
    public static class SDPSCommands
    {
        public static bool FeatureRequestPending { get; private set; }

        public static void CancelSendFeatureRequest(bool resend)
        {
            FeatureRequestPending = false;
        }
    }
}
