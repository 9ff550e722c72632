namespace Torritix.Services.SupportAssist.CorelibInfrastructure
{
    /// <summary>
    /// Message stays settable so handlers can replace it.
    /// </summary>
    public interface IMessageEventArguments
    {
        string Message { get; set; }
    }
}
