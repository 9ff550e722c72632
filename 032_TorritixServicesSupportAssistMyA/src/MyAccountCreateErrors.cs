namespace Torritix.Services.SupportAssist.MyAccount
{
    /// <summary>
    /// Messages shown to the user when the account service refuses to create an account.
    /// </summary>
    public static class MyAccountCreateErrors
    {
        public const string DefaultError = "The account could not be created. Please try again later.";
        public const string AliasExistsError = "An account with this email address already exists.";
        public const string PasswordPolicyViolation = "The password does not meet the password policy.";
    }
}
