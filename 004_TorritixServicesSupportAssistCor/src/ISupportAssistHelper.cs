using System;
using Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.SupportAssistInfrastructure
{
    public interface ISupportAssistHelper
    {
        DateTime GetLongestWarrantyExpiryDate(Warranty warranty);
    }
}
