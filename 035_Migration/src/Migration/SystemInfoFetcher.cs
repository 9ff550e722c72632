/*
 * Exchanges system information packets with the other PC over the connection from RoutePolicy and
 * reports the peer's hostname, manufacturer and model through the Changed event. Handle must be
 * called first: it records which side this instance is on and registers OnPacketReceived under the
 * "FetchSystemInfo" name. On the IMPORT side it also sends the local packet to start the exchange.
 * The other side answers a received packet with its own information and takes over the session id.
 * Dispose hands the stored callback id back to the connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Shared;
using CdmMessaging;
using CalvaDex.Packets.FetchSystemInfo;
using MimeLio;

namespace Migration
{
  public sealed class SystemInfoFetcher : IEventSource, IDisposable
  {
    static readonly ILogger TraceLog = LogManager.Instance.GetLogger(StringHolder.Text);
    static readonly Type logSourceType = typeof(SystemInfoFetcher);

    /// <summary>
    /// Set by Handle and read by OnPacketReceived and the raised event; it chooses which branch a
    /// received packet takes.
    /// </summary>
    DeviceKind deviceKind;
    /// <summary>
    /// Id returned when the callback is registered; Dispose passes it back to the connection.
    /// </summary>
    string callbackId;
    DeviceDiscoveredHandler changed;
    bool disposed;

    /// <summary>
    /// Add and remove change the delegate without a lock. Each pass combines or removes against a
    /// snapshot, and CompareExchange stores the result only if changed still equals that snapshot;
    /// otherwise the loop retries with the newer value, so concurrent subscribers are not lost.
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
    public void Handle(DeviceKind deviceKind) {
      this.deviceKind = deviceKind;

      //Must register callback for FetchSystemInfo children
      //This callback sends the PC systeminfo back to the caller
      TraceLog.Info(logSourceType, "FetchSystemInfoOfOtherPC - registering callback");
      callbackId = RoutePolicy.GetConnection().RequestValue("FetchSystemInfo", new MigrationCallback(OnPacketReceived));

      TraceLog.InfoFormat(logSourceType, "FetchSystemInfoOfOtherPC - callback with id {0} registered", callbackId);

      //must send packet to bidirectional child when it starts
      if (deviceKind == DeviceKind.IMPORT)
      {
        //Must send a "system information check" packet to fire off the feature child
        TraceLog.Info(logSourceType, "FetchSystemInfoOfOtherPC - Sending system information packet");
        CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket systemInfoPacket = SystemInformationFetcher.FetchSystemInformation(new DeviceInfoProvider());
        // The session id is attached only when one is already set; if it is null or empty, the
        // packet goes out without it.
        if (!string.IsNullOrEmpty(App.DataTransfer.MigrationInfo.Current.SessionId))
        {
          TraceLog.Info(logSourceType, "Adding SessionId in system information packet");
          systemInfoPacket.SessionId = App.DataTransfer.MigrationInfo.Current.SessionId;
        }
        RoutePolicy.GetConnection().ShutDown(systemInfoPacket, false);
      }
    }
    public void OnPacketReceived(PacketBase packet) {

      if (packet != null)
      {
        string packetType = packet.Command;
        if (string.Equals(packetType, "SystemInformationPacket"))
        {
          TraceLog.Info(logSourceType, "PacketReceived - Got SystemInformationPacket");
          if (deviceKind == DeviceKind.IMPORT)
          {
            CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket systemInfoPacket = packet as CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket;
            // Handlers run on the thread pool and the task is not awaited, so this method returns
            // before they finish. An exception from a handler goes to ReportError instead of to
            // the caller.
            Task task = Task.Run(delegate () {
              try
              {
                TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - START: raising SystemInformationGathered");
                // Copying the field first means a handler removed by another thread between the
                // null check and the call cannot cause a null invocation.
                DeviceDiscoveredHandler eventDelegate = changed;
                if (eventDelegate != null)
                {
                  eventDelegate(systemInfoPacket.Hostname, systemInfoPacket.Manufacturer, systemInfoPacket.Model, deviceKind);
                }
                TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - END: raising SystemInformationGathered");
              }
              catch (System.Exception e)
              {
                RoutePolicy.GetConnection().ReportError(e);
              }
            });
          }
          else
          {
            TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - Sending system information packet");
            // On the non-IMPORT side, a received packet is answered with this machine's own
            // information before the event is raised.
            CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket systemInfoPacket = SystemInformationFetcher.FetchSystemInformation(new DeviceInfoProvider());
            RoutePolicy.GetConnection().ShutDown(systemInfoPacket, false);

            CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket packetBack = packet as CalvaDex.Packets.FetchSystemInfo.SystemInformationPacket;
            // The session id comes from the peer's packet, which the IMPORT side fills in only
            // when Handle found one.
            App.DataTransfer.MigrationStatusHelper.SetSessionIdInOldPC(packetBack.SessionId);

            Task task = Task.Run(delegate () {
              try
              {
                TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - START: raising SystemInformationGathered");
                DeviceDiscoveredHandler eventDelegate = changed;
                if (eventDelegate != null)
                {
                  eventDelegate(packetBack.Hostname, packetBack.Manufacturer, packetBack.Model, deviceKind);
                }
                TraceLog.Info(SystemInfoFetcher.logSourceType, "PacketReceived - END: raising SystemInformationGathered");
              }
              catch (System.Exception e)
              {
                RoutePolicy.GetConnection().ReportError(e);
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
    /// The disposed flag makes later calls do nothing, so the callback id is handed back at most
    /// once.
    /// </summary>
    protected void Dispose(bool disposing)
    { //Implementation for IDisposable
      if (!disposed)
      {
        if (disposing)
        {
          RoutePolicy.GetConnection().SendCommand(callbackId);
        }
        disposed = true;
      }
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
