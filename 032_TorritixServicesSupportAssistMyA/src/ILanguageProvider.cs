namespace Torritix.Services.SupportAssist.MyAccount
{
    /// <summary>
    /// Language of the user interface, injected into MyAccount (the agent's container registers its implementation).
    /// </summary>
    public interface ILanguageProvider
    {
    }
}
