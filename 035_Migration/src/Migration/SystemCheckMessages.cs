using System.Collections.ObjectModel;
using MimeLio;

namespace Migration
{
  /// <summary>
  /// Fixed table of readiness messages exchanged during the system check. It holds both failures
  /// (low battery, no admin rights) and positive status entries (on AC power, OS version, network
  /// up).
  /// </summary>
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public static class SystemCheckMessages
  {
    public static readonly ReadOnlyDictionary<ErrorCode, ErrorInfo> Messages;
    /// <summary>
    /// Entries are added in no order of code. The numeric codes run from 2460 to 2498 with gaps,
    /// and some values are used only in the locale table.
    /// </summary>
    static SystemCheckMessages()
    {
      var h = DictionaryHolder.Invoke();
      InstanceHolder40.Call(h, ErrorCode.Process32BitOn64Bit, new ErrorInfo(2463, "32 Bit Process running trying to call a 64Bit process.", "32 Bit Process running trying to call a 64Bit process."));
      InstanceHolder40.Call(h, ErrorCode.NoNetworkConnection, new ErrorInfo(2482, "System is not connected to any network.", "System is not connected to any network."));
      // Old-PC battery and power entries (2461 and 2496) are kept separate from the general ones
      // (2465 and 2464), so each machine's state can be reported apart.
      InstanceHolder40.Call(h, ErrorCode.OldPcBatteryCritical, new ErrorInfo(2461, "Battery is critical on old PC", "Battery is critical on old PC"));
      InstanceHolder40.Call(h, ErrorCode.AdminAccessRequired, new ErrorInfo(2462, "Administrator access required.", "Administrator access required."));
      InstanceHolder40.Call(h, ErrorCode.NotOnAcPower, new ErrorInfo(2464, "System is not plugged to AC Power source", "System is not plugged to AC Power source"));
      InstanceHolder40.Call(h, ErrorCode.BatteryCritical, new ErrorInfo(2465, "Battery Percentage is at a critical level", "Battery Percentage is at a critical level"));
      InstanceHolder40.Call(h, ErrorCode.NetworkInfoFetchFailed, new ErrorInfo(2460, "Failed to get Network Information", "Failed to get Network Information"));
      InstanceHolder40.Call(h, ErrorCode.ProfilePhotoUnavailable, new ErrorInfo(2470, "User profile photo is not available", "User profile photo is not available"));
      InstanceHolder40.Call(h, ErrorCode.OsBelowVersion8, new ErrorInfo(2473, "Operating System is below Version 8.0", "Operating System is below Version 8.0"));
      InstanceHolder40.Call(h, ErrorCode.PcOnAcPower, new ErrorInfo(2474, "User PC Connected to AC Power Source", "User PC Connected to AC Power Source"));
      InstanceHolder40.Call(h, ErrorCode.OsWindows8, new ErrorInfo(2475, "User PC Operating on WINDOWS 8", "User PC Operating on WINDOWS 8"));
      InstanceHolder40.Call(h, ErrorCode.OsWindows81, new ErrorInfo(2476, "User PC Operating on WINDOWS 8.1", "User PC Operating on WINDOWS 8.1"));
      InstanceHolder40.Call(h, ErrorCode.OsWindows10, new ErrorInfo(2477, "User PC Operating on WINDOWS 10", "User PC Operating on WINDOWS 10"));
      InstanceHolder40.Call(h, ErrorCode.ConnectedToNetwork, new ErrorInfo(2478, "User PC Connected to a network", "User PC Connected to a network"));
      InstanceHolder40.Call(h, ErrorCode.RunningAsAdmin, new ErrorInfo(2479, "Application Running in ADMIN Mode", "Application Running in ADMIN Mode"));
      // The locale check here asks for en-US on this machine. Comparing locales between the two
      // PCs is done in LocaleErrorMessages.
      InstanceHolder40.Call(h, ErrorCode.LocaleNotEnUs, new ErrorInfo(2480, "System Locale is not en-US", "System Locale is not en-US"));
      InstanceHolder40.Call(h, ErrorCode.AppsRequiringClose, new ErrorInfo(2481, "Following Applications Running need to be closed", "Following Applications Running need to be closed"));
      InstanceHolder40.Call(h, ErrorCode.RequiresWindows10, new ErrorInfo(2483, "New PC only Supports Windows 10, Found Lower Version", "New PC only Supports Windows 10, Found Lower Version"));
      InstanceHolder40.Call(h, ErrorCode.NotRunningAsAdmin, new ErrorInfo(2484, "User is not running application in admin mode", "User is not running application in admin mode"));
      InstanceHolder40.Call(h, ErrorCode.OldPcOnAcPower, new ErrorInfo(2496, "User Old PC connected to AC power", "User Old PC connected to AC power"));
      InstanceHolder40.Call(h, ErrorCode.FirewallInboundBlocked, new ErrorInfo(2498, "Firewall inbound connections blocked", "Firewall inbound connections blocked"));
      // Wrapped read-only once, after every entry has been added.
      Messages = InstanceHolder002.Invoke(h);
    }
  }
}
