namespace Torritix.Services.SupportAssist.SupportAssistUtilities.Utilities
{
    /// <summary>
    /// Language of the user interface handed to MyAccount (registered by 011; ILanguageProvider has no members).
    /// </summary>
    public class LanguageProvider : Torritix.Services.SupportAssist.MyAccount.ILanguageProvider
    {
    }
}
