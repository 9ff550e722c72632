/*
 * Builds, once when the class is first used, a read-only table from ErrorCode to ErrorInfo for
 * system check results, pairing each code with a number and two identical message strings. Entries
 * cover failure states, such as missing admin rights or a critical battery, and also plain status
 * reports, such as the detected Windows version or a working network connection. A lookup here
 * therefore does not by itself mean that something failed.
 */
using System.Collections.ObjectModel;
using MimeLio;

namespace Migration
{
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public static class SystemCheckMessages
  {
    /// <summary>
    /// Assigned only by the static constructor. For a code with no entry, the indexer throws
    /// KeyNotFoundException while TryGetValue returns false.
    /// </summary>
    public static readonly ReadOnlyDictionary<ErrorCode, ErrorInfo> Messages;
    static SystemCheckMessages()
    {
      // Entries are added in no numeric order. Their numbers run from 2460 to 2498 with gaps, each
      // appears once, and none falls in the 2485 to 2493 range used by LocaleErrorMessages. A
      // repeated key would make Add throw and the type initializer fail.
      var h = new System.Collections.Generic.Dictionary<ErrorCode, ErrorInfo>();
      h.Add(ErrorCode.Process32BitOn64Bit, new ErrorInfo(2463, "32 Bit Process running trying to call a 64Bit process.", "32 Bit Process running trying to call a 64Bit process."));
      h.Add(ErrorCode.NoNetworkConnection, new ErrorInfo(2482, "System is not connected to any network.", "System is not connected to any network."));
      h.Add(ErrorCode.OldPcBatteryCritical, new ErrorInfo(2461, "Battery is critical on old PC", "Battery is critical on old PC"));
      h.Add(ErrorCode.AdminAccessRequired, new ErrorInfo(2462, "Administrator access required.", "Administrator access required."));
      h.Add(ErrorCode.NotOnAcPower, new ErrorInfo(2464, "System is not plugged to AC Power source", "System is not plugged to AC Power source"));
      h.Add(ErrorCode.BatteryCritical, new ErrorInfo(2465, "Battery Percentage is at a critical level", "Battery Percentage is at a critical level"));
      h.Add(ErrorCode.NetworkInfoFetchFailed, new ErrorInfo(2460, "Failed to get Network Information", "Failed to get Network Information"));
      h.Add(ErrorCode.ProfilePhotoUnavailable, new ErrorInfo(2470, "User profile photo is not available", "User profile photo is not available"));
      h.Add(ErrorCode.OsBelowVersion8, new ErrorInfo(2473, "Operating System is below Version 8.0", "Operating System is below Version 8.0"));
      h.Add(ErrorCode.PcOnAcPower, new ErrorInfo(2474, "User PC Connected to AC Power Source", "User PC Connected to AC Power Source"));
      h.Add(ErrorCode.OsWindows8, new ErrorInfo(2475, "User PC Operating on WINDOWS 8", "User PC Operating on WINDOWS 8"));
      h.Add(ErrorCode.OsWindows81, new ErrorInfo(2476, "User PC Operating on WINDOWS 8.1", "User PC Operating on WINDOWS 8.1"));
      h.Add(ErrorCode.OsWindows10, new ErrorInfo(2477, "User PC Operating on WINDOWS 10", "User PC Operating on WINDOWS 10"));
      h.Add(ErrorCode.ConnectedToNetwork, new ErrorInfo(2478, "User PC Connected to a network", "User PC Connected to a network"));
      h.Add(ErrorCode.RunningAsAdmin, new ErrorInfo(2479, "Application Running in ADMIN Mode", "Application Running in ADMIN Mode"));
      h.Add(ErrorCode.LocaleNotEnUs, new ErrorInfo(2480, "System Locale is not en-US", "System Locale is not en-US"));
      h.Add(ErrorCode.AppsRequiringClose, new ErrorInfo(2481, "Following Applications Running need to be closed", "Following Applications Running need to be closed"));
      h.Add(ErrorCode.RequiresWindows10, new ErrorInfo(2483, "New PC only Supports Windows 10, Found Lower Version", "New PC only Supports Windows 10, Found Lower Version"));
      h.Add(ErrorCode.NotRunningAsAdmin, new ErrorInfo(2484, "User is not running application in admin mode", "User is not running application in admin mode"));
      h.Add(ErrorCode.OldPcOnAcPower, new ErrorInfo(2496, "User Old PC connected to AC power", "User Old PC connected to AC power"));
      h.Add(ErrorCode.FirewallInboundBlocked, new ErrorInfo(2498, "Firewall inbound connections blocked", "Firewall inbound connections blocked"));
      // Assigned only after every entry is added, so readers never see a partly filled table.
      Messages = new ReadOnlyDictionary<ErrorCode, ErrorInfo>(h);
    }
  }
}
