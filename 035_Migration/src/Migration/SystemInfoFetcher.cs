using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Shared;
using CdmMessaging;
using CalvaDex.Packets.FetchSystemInfo;
using MimeLio;

namespace Migration
{
  /// <summary>
  /// Handles the FetchSystemInfo exchange between the two PCs. The new PC sends its system info
  /// first; the old PC answers with its own and both sides raise Changed with what the other
  /// machine reported.
  /// </summary>
  public sealed class SystemInfoFetcher : IEventSource, IDisposable
  {
    static readonly Logger2 TraceLog = LogManager.LogManager.GetLogger(StringHolder.Text);
    static readonly Type logSourceType = Holder0522.Invoke(TypeHandleProvider20.GetTypeHandle());

    DeviceKind deviceKind;
    string callbackId;
    DeviceDiscoveredHandler changed;
    bool disposed;

    /// <summary>
    /// Lock-free add and remove: the compare-exchange loop retries until no other thread swapped
    /// the delegate in between, so concurrent subscribers are never lost.
    /// </summary>
    public event DeviceDiscoveredHandler Changed {
      add {
        DeviceDiscoveredHandler x = changed;
        DeviceDiscoveredHandler y;
        do {
          y = x;
          DeviceDiscoveredHandler a = (DeviceDiscoveredHandler)Delegate.Combine(y, value);
          x = System.Threading.Interlocked.CompareExchange<DeviceDiscoveredHandler>(ref changed, a, y);
        } while ((object)x != (object)y);
      }
      remove {
        DeviceDiscoveredHandler x = changed;
        DeviceDiscoveredHandler y;
        do {
          y = x;
          DeviceDiscoveredHandler a = (DeviceDiscoveredHandler)Delegate.Remove(y, value);
          x = System.Threading.Interlocked.CompareExchange<DeviceDiscoveredHandler>(ref changed, a, y);
        } while ((object)x != (object)y);
      }
    }
    /// <summary>
    /// Call once per instance. A second call registers another callback and overwrites callbackId,
    /// so Dispose would only unregister the last one.
    /// </summary>
    public void Handle(DeviceKind deviceKind) {
      this.deviceKind = deviceKind;

      //Must register callback for FetchSystemInfo children
      //This callback sends the PC systeminfo back to the caller
      TraceLog.Info(logSourceType, "FetchSystemInfoOfOtherPC - registering callback");
      // The callback must be registered before any packet is sent, or the other PC's reply could
      // arrive with no handler to receive it.
      callbackId = RoutePolicy.Invoke().RegisterCallback("FetchSystemInfo", new MigrationCallback(OnPacketReceived));

      TraceLog.InfoFormat(logSourceType, "FetchSystemInfoOfOtherPC - callback with id {0} registered", callbackId);

      //must send packet to bidirectional child when it starts
      if (deviceKind == DeviceKind.NewPc)
      {
        //Must send a "system information check" packet to fire off the feature child
        TraceLog.Info(logSourceType, "FetchSystemInfoOfOtherPC - Sending system information packet");
        CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket systemInfoPacket = SystemInformationFetcher.FetchSystemInformation(new DeviceInfoProvider());
        // The session id is attached only when the check on it fails; otherwise the packet goes
        // out without it.
        if (!SingletonHolder79.Invoke(Holder0712.Call(MigrationConfig.SessionId)))
        {
          TraceLog.Info(logSourceType, "Adding SessionId in system information packet");
          Holder0132.Call(systemInfoPacket, Holder0712.Call(MigrationConfig.SessionId));
        }
        RoutePolicy.Invoke().SendPacket(systemInfoPacket, false);
      }
    }
    /// <summary>
    /// Runs for every packet on the FetchSystemInfo route. Null packets and other packet types are
    /// only logged and otherwise ignored.
    /// </summary>
    public void OnPacketReceived(PacketBase packet) {

      if (packet != null)
      {
        string packetType = CommandAccessor.Call(packet);
        if (MessageFilter.Invoke(packetType, "SystemInformationPacket"))
        {
          TraceLog.Info(logSourceType, "PacketReceived - Got SystemInformationPacket");
          // On the new PC this packet is the old PC's reply, so the exchange ends here and nothing
          // is sent back.
          if (deviceKind == DeviceKind.NewPc)
          {
            CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket systemInfoPacket = SystemInformationPacketCaster.AsSystemInformationPacket(packet);
            // Subscribers run off the messaging thread, and any exception they throw is reported
            // rather than allowed to reach the channel.
            Task task = SingletonHolder103.Invoke(delegate () {
              try
              {
                TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - START: raising SystemInformationGathered");
                // The delegate is copied first, so an unsubscribe between the null check and the
                // call cannot cause a null dereference.
                DeviceDiscoveredHandler eventDelegate = changed;
                if (eventDelegate != null)
                {
                  ProtectedInstanceHolder09.Call(eventDelegate, Holder116.Call(systemInfoPacket), InstanceHolder027.Call(systemInfoPacket), SharedHolder182.Call(systemInfoPacket), deviceKind);
                }
                TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - END: raising SystemInformationGathered");
              }
              catch (System.Exception e)
              {
                RoutePolicy.Invoke().ReportException(e);
              }
            });
          }
          else
          {
            // On the old PC, the reply is sent before the event is raised, so the new PC is not
            // kept waiting on local subscribers.
            TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - Sending system information packet");
            CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket systemInfoPacket = SystemInformationFetcher.FetchSystemInformation(new DeviceInfoProvider());
            RoutePolicy.Invoke().SendPacket(systemInfoPacket, false);

            CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket packetBack = SystemInformationPacketCaster.AsSystemInformationPacket(packet);
            StatusReporter.Report(SharedHolder36.Call(packetBack));

            Task task = SingletonHolder103.Invoke(delegate () {
              try
              {
                TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - START: raising SystemInformationGathered");
                DeviceDiscoveredHandler eventDelegate = changed;
                if (eventDelegate != null)
                {
                  ProtectedInstanceHolder09.Call(eventDelegate, Holder116.Call(packetBack), InstanceHolder027.Call(packetBack), SharedHolder182.Call(packetBack), deviceKind);
                }
                TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - END: raising SystemInformationGathered");
              }
              catch (System.Exception e)
              {
                RoutePolicy.Invoke().ReportException(e);
              }
            });
          }
        }
        else
        {
          TraceLog.Error(logSourceType, "PacketReceived - Unknown packet received");
        }
      }
      else
      {
        TraceLog.Error(logSourceType, "PacketReceived - packet is null");
      }
    }
    /// <summary>
    /// Safe to call more than once, since only the first call unregisters. When disposing is false,
    /// the callback is left registered.
    /// </summary>
    protected void Dispose6(bool disposing)
    { //Implementation for IDisposable
      if (!disposed)
      {
        if (disposing)
        {
          RoutePolicy.Invoke().UnregisterCallback(callbackId);
        }
        disposed = true;
      }
    }
    public void Dispose()
    {
      Dispose6(true);
      // Runs after the cleanup above, so it happens only once that cleanup has finished.
      SingletonHolder126.Invoke(this);
    }
  }
}
