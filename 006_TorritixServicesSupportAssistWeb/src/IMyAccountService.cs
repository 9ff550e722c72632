using DomainModel = Torritix.Services.SupportAssist.DomainModel;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// Defines all the methods of IMyAccountService interface
    /// </summary>
    public interface IMyAccountService
    {
        /// <summary>
        /// Create MyTorritix account for SAV 2.0 user.
        /// </summary>
        /// <param name="customerContact">customer contact holds customer details</param>
        /// <returns>Returns service response</returns>
        DomainModel.ServiceResponse CreateMyAccount(DomainModel.CustomerContact customerContact);
    }
}
