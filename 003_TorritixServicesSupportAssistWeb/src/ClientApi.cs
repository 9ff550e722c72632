namespace Torritix.Services.SupportAssist.WebsocketConnection
{
    /// <summary>
    /// Request types of a ClientRequest sent over the web socket (ClientRequest/GetApiResponse).
    /// </summary>
    public enum ClientApi
    {
        InvokeWebApiCall
    }
}
