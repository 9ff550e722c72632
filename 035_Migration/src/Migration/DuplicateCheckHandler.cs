/*
 * Links duplicate-check traffic on the peer connection to DuplicateCheckCoordinator.
 * RegisterCallback asks the connection for a "DuplicateCheck" callback that points at HandlePacket
 * and stores the returned id in shared static state. UnregisterCallback later sends that id back,
 * so it should follow a registration. HandlePacket picks a coordinator method from the packet's
 * Command string. Search requests and stop requests are handled on the calling thread, while
 * search responses run on the thread pool.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using CalvaDex.Packets.DuplicateCheck;

namespace Migration
{
  [ExcludeFromCodeCoverage]
  public static class DuplicateCheckHandler
  {
    
    /// <summary>
    /// Stays null until RegisterCallback runs, and becomes empty when no connection existed at
    /// registration.
    /// </summary>
    private static string callbackId;
    private static readonly ILogger logger = LogManager.Instance.GetLogger(string.Empty);
    private static readonly System.Type logSourceType = typeof(DuplicateCheckHandler);
    public static void RegisterCallback()
    {
      logger.Info(logSourceType, "Registered callback for Duplicate");
      IPeerConnection connection = RoutePolicy.GetConnection();
      string id;
      if (connection == null)
      {
        id = string.Empty;
      }
      else
      {
        id = connection.RequestValue("DuplicateCheck", new MigrationCallback(HandlePacket));
      }
      callbackId = id;
    }

    
    /// <summary>
    /// Null packets are ignored. Each recognised command is cast to its packet type, so a packet
    /// whose Command does not match its actual type throws InvalidCastException.
    /// </summary>
    public static void HandlePacket(PacketBase packet)
    {
      if (packet != null)
      {
        string packetType = packet.Command;
        if (packetType == "RequestFileSearchPacket")
        {
          RequestFileSearchPacket request = (RequestFileSearchPacket)packet;
          logger.Info(logSourceType, "Received: RequestFileSearchPacket. PermutationId:" + request.PermutationId);
          DuplicateCheckCoordinator.HandleRequestFileSearchPacket(request);
        }
        else
        if (packetType == "ResponseFileSearchPacket")
        {
          ResponseFileSearchPacket response = (ResponseFileSearchPacket)packet;
          logger.Info(logSourceType, "Received: ResponseFileSearchPacket. PermutationId:" + response.PermutationId);
          // Recording the results goes on to the next level, which may wait for this PC's own
          // search: it must not hold up the channel's reads (an error is reported as the channel
          // reports a callback's).
          Task.Run(() => DuplicateCheckCoordinator.HandleResponseFileSearchPacket(response))
            .ContinueWith(failed => RoutePolicy.GetConnection()?.ReportError(failed.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
        }
        else
        if (packetType == "StopDuplicateCheckPacket")
        {
          StopDuplicateCheckPacket stop = (StopDuplicateCheckPacket)packet;
          logger.InfoFormat(logSourceType, "Received: StopDuplicateCheckPacket. PermutationId: {0}", stop.PermutationId);
          // A stop packet with an empty permutation id is logged but not passed on.
          if (stop.PermutationId != Guid.Empty)
          {
            DuplicateCheckCoordinator.HandleStopDuplicateCheckPacket(stop.PermutationId);
          }
        }
        else
        {
          logger.Error(logSourceType, "Found Invalid packet: " + packet.Command);
        }
      }
    }
    
    public static void UnregisterCallback()
    {
      logger.Info(logSourceType, "Deregistering callback for duplicate check");
      IPeerConnection connection = RoutePolicy.GetConnection();
      if (connection != null)
      {
        // Nothing is sent when no connection exists at this point.
        connection.SendCommand(callbackId);
      }
    }
  }
}
