using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    using DomainModel;

    /// <summary>
    /// IPhoneHomeServer implementation
    /// </summary>
    public interface IPhoneHomeServer
    {
        /// <summary>
        /// This indicates whether SAV 2.0 service registered with Phone Home.
        /// </summary>
        /// <returns>Returns registered or not.</returns>
        bool IsRegistered();

        /// <summary>
        /// This will register SAV 2.0.
        /// </summary>
        /// <param name="customer">Customer details object</param>
        /// <param name="secondaryContact">Secondary contact details object</param>
        /// <param name="accessToken">This holds the access token</param>
        /// <param name="isOneToOne">Specify wheather One to one registation</param>
        /// <param name="deviceDetails">Device details - model, manufacturer and 
        /// service tag</param>
        /// <param name="isTechDirectUser">Specifies whether it is a techdirect user.</param>
        /// <param name="providerType">Type of the provider</param>
        /// <param name="deviceGroupName">Device group Name</param>
        /// <returns>Return PhHo registration ID if registered.
        /// Return SSo uri if registered Requires SSO
        /// Return string empty if failed to register.</returns>
        string Register(CustomerContact customer, CustomerContact secondaryContact, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "", string deviceGroupName = "");

        /// <summary>
        /// This will denesitize(delete) SAV 2.0 from all necessary systems.
        /// </summary>
        /// <param name="myAccountProfileId">Gives MyAccount profile ID</param>
        /// <param name="phoneHomeServerRegistrationId">Gives Phone Home ID</param>
        /// <param name="deviceDetails"> Device Details like Service tag, Device Model and Manufacturer name</param>
        /// <returns>Returns boolen (success or failure case)</returns>
        bool DeRegister(string myAccountProfileId, string phoneHomeServerRegistrationId, DeviceDetails deviceDetails);

        /// <summary>
        ///  Get the pass code for the TorritixConnect
        /// </summary>
        /// <param name="registrionId">Registration ID</param>
        /// <param name="deviceDetails">Device details - model, manufacturer and 
        /// service tag</param>
        /// <param name="accessToken">Access Token</param>
        TorritixConnectDetails GetTorritixConnectPasscode(string registrionId, DeviceDetails deviceDetails, string accessToken);

        /// <summary>
        /// Creates the case using PhoneHome server
        /// </summary>
        /// <param name="primaryContact">primary contact object</param>
        /// <param name="secondaryContact">secondary contact object</param>
        /// <param name="alerts">alert collection</param>
        /// <param name="isTechDirectUser">Specifies whether it is a techdirect user.</param>
        /// <param name="isOneToOne">Specifies whether it is one to one registered or fleet user</param>
        /// <param name="registrationId">registration ID</param>
        /// <param name="deviceDetails">Device details</param>
        /// <param name="accessToken">access token</param>
        /// <param name="fusId">FUS ID</param>
        /// <param name="isAnonymousUpload">Specifies whether upload is anonymous</param>
        /// <returns>Case details</returns>
        IEnumerable<DomainModel.CaseDetails> CreateCase(CustomerContact primaryContact, CustomerContact secondaryContact, IEnumerable<Alert> alerts, bool isTechDirectUser, bool isOneToOne, string registrationId, DeviceDetails deviceDetails, string accessToken, string fusId, bool isAnonymousUpload);

        /// <summary>
        /// Fetches the case details for the requested service tag.
        /// </summary>
        /// <param name="registrionId">Registration ID</param>
        /// <param name="deviceDetails">Device details</param>
        /// <returns>Case details</returns>
        IEnumerable<CaseDetails> CaseQuery(string registrionId, DeviceDetails deviceDetails);

        /// <summary>
        /// This will get primary contact and secondary from SA server.
        /// </summary>
        /// <param name="accessToken">Access Token</param>
        /// <param name="deviceDetails">Device details - model, manufacturer and 
        /// service tag</param>
        /// <returns>Collection of customer contact details</returns>
        List<CustomerContact> GetContacts(string accessToken, DeviceDetails deviceDetails);

        /// <summary>
        /// This will Update primary contact and secondary contact from SA server
        /// </summary>
        /// <param name="primaryContact">Primary Contact Object</param>
        ///  /// <param name="secondaryContact">Secondary Contact Object</param>
        /// <param name="prevCompany">Company Name</param>
        /// <param name="prevEmail">Email Address</param>
        /// <param name="prevPhoneNumber">Phone Number</param>
        /// <param name="accessToken">Access Token</param>
        /// <param name="deviceDetails">Device details - model, manufacturer and 
        /// service tag</param>
        /// <param name="registrationId">phone home registration Id</param>
        /// <param name="profileID">my account profile ID</param>
        /// <param name="providerType">Type of the provider</param>
        /// <returns>Success or Failure status</returns>
        string UpdateContacts(CustomerContact primaryContact, CustomerContact secondaryContact, string prevCompany, string prevEmail, string prevPhoneNumber, string accessToken, DeviceDetails deviceDetails, string registrationId, string profileID, string providerType = "");

        /// <summary>
        /// Sends service tag and get warranty details
        /// </summary>
        ///<param name="withTimeStamp">Flag to set time stamp</param>
        /// <returns>Response back from server</returns>
        List<Warranty> WarrantyCheck(bool withTimeStamp = true);

        /// <summary>
        /// Gets the recommendation from phone home server and return a collection of recommendations
        /// </summary>
        /// <param name="alerts">Collection of alerts</param>
        /// <param name="batchId">FUS Batch ID</param>
        /// <param name="accessToken">Access token</param>
        /// <param name="registrationId">Phone home registration ID</param>
        /// <param name="deviceDetails">Device details</param>
        /// <param name="fusId">FUS ID</param>
        /// <param name="isAnonymousUpload">Specifies whether upload is anonymous</param>
        /// <param name="response">Response details</param>
        /// <returns>FUS id and Torritix connect ids</returns>
        IEnumerable<Alert> GetRecommendation(IEnumerable<Alert> alerts, string batchId, string accessToken, string registrationId, DeviceDetails deviceDetails, string fusId, bool isAnonymousUpload, out ResponseDetails response);

        /// <summary>
        /// This will write the info messages to event log.
        /// </summary>
        /// <param name="source">Message source</param>
        /// <param name="description">Descripition of message</param>
        /// <param name="level">Severity Level</param>
        /// <param name="eventId">Unique Identifier for the event.</param>
        /// <param name="category">Specifies operation being performed.</param>
        /// <param name="data">Specific data</param>
        void WriteInfoToEventLog(string source, string description, EventLogEntryType level, int eventId, short category, byte[] data);

        /// <summary>
        /// Test end to end communication between SAAgent and PhoneHome
        /// </summary>
        /// <param name="primaryContact">Customer contact details</param>
        /// <param name="secondaryContact">Customer contact details</param>
        /// <param name="registrationId">Phone home registration ID</param>
        /// <param name="accessToken">Access token</param>
        /// <param name="isOneToOne">Specifies whether OneToOne service registered</param>
        /// <param name="deviceDetails">Device details</param>
        /// <param name="isTechDirectUser">Specifies whether it is a techdirect user.</param>
        /// <param name="providerType">Type of the provider</param>
        /// <returns>True, if end to end is working; else false.</returns>
        bool TestService(CustomerContact primaryContact, CustomerContact secondaryContact, string registrationId, string accessToken, bool isOneToOne, DeviceDetails deviceDetails, bool isTechDirectUser, string providerType = "");

        /// <summary>
        /// Check whether the upload of a primary data and cc upload categorical data is allowed or restricted in site configurations
        /// </summary>
        /// <param name="serviceTag">Service Tag</param>
        /// /// <param name="accessToken">Access token</param>
        /// <returns>Site Configurations info</returns>
        SiteConfigurationsInfo GetsiteConfigurations(string serviceTag, string accessToken);

        /// <summary>
        /// API to validate the input.
        /// </summary>
        /// <param name="input">Input must be in JSON format</param>
        /// <returns><value>True</value> when JSON passes the input validation; otherwise <value>False</value>.</returns>
        bool IsJsonInputValidatedSuccess(string input);

    }
}
