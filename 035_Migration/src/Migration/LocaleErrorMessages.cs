/*
 * Builds, once at type initialization, a read-only lookup from each LocaleErrorCode to an
 * ErrorInfo that holds a number and two message strings; callers read Messages but cannot change
 * it.
 */
using System.Collections.ObjectModel;
using MimeLio;

namespace Migration
{
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public static class LocaleErrorMessages
  {
    public static readonly ReadOnlyDictionary<LocaleErrorCode, ErrorInfo> Messages;
    static LocaleErrorMessages()
    {
      // Add throws on a repeated key, so listing one code twice would make the type initializer
      // fail and every later access to Messages throw.
      var h = new System.Collections.Generic.Dictionary<LocaleErrorCode, ErrorInfo>();
      h.Add(LocaleErrorCode.Unauthorized, new ErrorInfo(2486, "LOCALES DO NOT MATCH", "LOCALES DO NOT MATCH"));
      h.Add(LocaleErrorCode.Timeout, new ErrorInfo(2485, "Could not fetch Locale information", "Could not fetch Locale information"));
      h.Add(LocaleErrorCode.Expired, new ErrorInfo(2492, "No Accounts with similar user name", "No Accounts with similar user name"));
      h.Add(LocaleErrorCode.Malformed, new ErrorInfo(2491, "Similar profile exists but not logged in", "Similar profile exists but not logged in"));
      h.Add(LocaleErrorCode.Throttled, new ErrorInfo(2489, "Failed to fetch User Accounts", "Failed to fetch User Accounts"));
      h.Add(LocaleErrorCode.Conflict, new ErrorInfo(2488, "User home location path not available", "User home location path not available"));
      h.Add(LocaleErrorCode.NotFound, new ErrorInfo(2487, "User name not available", "User name not available"));
      h.Add(LocaleErrorCode.Unavailable, new ErrorInfo(2490, "User profile Packet could not be retrieved", "User profile Packet could not be retrieved"));
      h.Add(LocaleErrorCode.Unknown, new ErrorInfo(2493, "Logged In User Profiles dont match", "Logged In User Profiles dont match"));
      // The filled dictionary is wrapped, and the local h is kept nowhere else, so after this line
      // no code can add or replace entries.
      Messages = new ReadOnlyDictionary<LocaleErrorCode, ErrorInfo>(h);
    }
  }
}
