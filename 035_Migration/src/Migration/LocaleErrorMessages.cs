using System.Collections.ObjectModel;
using MimeLio;

namespace Migration
{
  /// <summary>
  /// Fixed table of locale and user-profile matching errors. It is built once, in the static
  /// constructor, and read-only from then on.
  /// </summary>
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public static class LocaleErrorMessages
  {
    public static readonly ReadOnlyDictionary<ErrorCode2, ErrorInfo> Messages;
    /// <summary>
    /// Each error code maps to a numeric code followed by two texts, which are identical in every
    /// entry. The numeric codes here run from 2485 to 2493.
    /// </summary>
    static LocaleErrorMessages()
    {
      var h = SharedInstanceHolder29.Invoke();
      // Each key may be added only once. If the add call rejects duplicates, as dictionary adds
      // do, a repeated key makes the type initializer fail and the type cannot be used.
      Holder40.Call(h, ErrorCode2.LocalesDoNotMatch, new ErrorInfo(2486, "LOCALES DO NOT MATCH", "LOCALES DO NOT MATCH"));
      Holder40.Call(h, ErrorCode2.LocaleInfoFetchFailed, new ErrorInfo(2485, "Could not fetch Locale information", "Could not fetch Locale information"));
      Holder40.Call(h, ErrorCode2.NoSimilarUserAccount, new ErrorInfo(2492, "No Accounts with similar user name", "No Accounts with similar user name"));
      Holder40.Call(h, ErrorCode2.SimilarProfileNotLoggedIn, new ErrorInfo(2491, "Similar profile exists but not logged in", "Similar profile exists but not logged in"));
      Holder40.Call(h, ErrorCode2.UserAccountsFetchFailed, new ErrorInfo(2489, "Failed to fetch User Accounts", "Failed to fetch User Accounts"));
      Holder40.Call(h, ErrorCode2.UserHomePathUnavailable, new ErrorInfo(2488, "User home location path not available", "User home location path not available"));
      Holder40.Call(h, ErrorCode2.UserNameUnavailable, new ErrorInfo(2487, "User name not available", "User name not available"));
      Holder40.Call(h, ErrorCode2.UserProfilePacketMissing, new ErrorInfo(2490, "User profile Packet could not be retrieved", "User profile Packet could not be retrieved"));
      Holder40.Call(h, ErrorCode2.UserProfilesMismatch, new ErrorInfo(2493, "Logged In User Profiles dont match", "Logged In User Profiles dont match"));
      // Callers get only the read-only wrapper, so entries cannot be changed after startup.
      Messages = Holder106.Invoke(h);
    }
  }
}
