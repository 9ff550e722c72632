using DomainModel = Torritix.Services.SupportAssist.DomainModel;
using DDVProvider = Torritix.Services.SupportAssist.TorritixDataVaultProvider.TorritixDataVault;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Defines methods and properties of HeartBeat service
    /// </summary>
    public interface IHeartBeatService
    {
        /// <summary>
        /// Sending heart beat request to heart beat server.
        /// </summary>
        /// <param name="hbRequestDetails">HeartBeat Request</param>
        /// <param name="ddvSummaryInfo">DDV Asset Info</param>
        /// <returns>HeartBeat response info</returns>
        DomainModel.HBResponseDetails SendHeartBeat(DomainModel.HBRequestDetails hbRequestDetails, DDVProvider.DCSA_Summary_Log ddvSummaryInfo);
    }
}
