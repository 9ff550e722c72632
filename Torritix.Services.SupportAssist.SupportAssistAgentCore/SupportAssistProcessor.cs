using System;
using System.Linq;
using System.ServiceProcess;
using Torritix.Services.SupportAssist.CommonUtilities;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.Logger;
using Torritix.Services.SupportAssist.SupportAssistInfrastructure;

namespace Torritix.Services.SupportAssist.SupportAssistAgentCore
{
    /// <summary>
    /// Receives the service's session changes once the full package runs (Bootstrapper.SessionChangeAction).
    /// </summary>
    public interface ISupportAssistProcessor
    {
        void OnSessionChange(SessionChangeReason reason);
    }

    public abstract class SupportAssistProcessor : ISupportAssistProcessor
    {
        protected SupportAssistProcessor(IKeyProvider keyProvider)
        {
            KeyProvider = keyProvider;
        }

        protected IKeyProvider KeyProvider { get; private set; }

        [Unity.OptionalDependency]
        public INotificationProcessor NotificationProcessor { get; set; }

        public virtual void OnSessionChange(SessionChangeReason reason)
        {
            LogManager.GetLogger(GetType()).Info("Session change received: " + reason);
            if (reason == SessionChangeReason.SessionUnlock || reason == SessionChangeReason.SessionLogon)
            {
                NotificationProcessor?.ShowNotificationsOnSessionChange();
            }
        }
    }

    public class ConsumerSupportAssistProcessor : SupportAssistProcessor
    {
        public ConsumerSupportAssistProcessor(IKeyProvider keyProvider) : base(keyProvider)
        {
        }
    }

    public class CommercialSupportAssistProcessor : SupportAssistProcessor
    {
        public CommercialSupportAssistProcessor(IKeyProvider keyProvider) : base(keyProvider)
        {
        }
    }

    public class PromanageSupportAssistProcessor : SupportAssistProcessor
    {
        public PromanageSupportAssistProcessor(IKeyProvider keyProvider) : base(keyProvider)
        {
        }
    }

    public class SupportAssistHelper : ISupportAssistHelper
    {
        /// <summary>
        /// The expiry date of the warranty held (DateTime.MinValue when there is none).
        /// </summary>
        public DateTime GetLongestWarrantyExpiryDate(Warranty warranty)
        {
            return warranty == null ? DateTime.MinValue : warranty.ExpiryDate;
        }
    }
}
