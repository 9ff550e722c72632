namespace Torritix.Services.SupportAssist.WebServiceInfrastructure
{
    /// <summary>
    /// FUSLite file upload (click-stream uploads to their own url).
    /// </summary>
    public interface IFileUpload : IBaseFileUpload
    {
    }

    /// <summary>
    /// File upload to the Azure endpoint.
    /// </summary>
    public interface IAzureFileUpload : IBaseFileUpload
    {
    }
}
