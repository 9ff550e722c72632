namespace Migration
{

    using CalvaDex.Packets.Battery;
    using System;

    /// <summary>
    /// Defines the <see cref="BatteryMessenger" />
    /// </summary>
    public sealed class BatteryMessenger
    {

        /// <summary>
        /// Whether received battery messages are handled.
        /// </summary>
        public static bool IsEnabled;

        /// <summary>
        /// Delegate for the BatteryMessageReceived event.
        /// </summary>
        /// <param name="batteryMessage"></param>
        public delegate void BatteryMessageHandler(string batteryMessage);

        /// <summary>
        /// The BatteryMessageReceived event.
        /// </summary>
        public static event BatteryMessageHandler BatteryMessageReceived;

        /// <summary>
        /// Enables or disables battery message handling and subscribes to battery messages.
        /// </summary>
        /// <param name="enabled">Whether battery messages are handled.</param>
        public void SetEnabled(bool enabled)
        {
            // The flag is static and shared by all instances, and it is set before the connection
            // check, so it changes even when no subscription is made.
            IsEnabled = enabled;

            var messagingClient = RoutePolicy.GetConnection();
            if (messagingClient == null)
            {
                return;
            }
            // A subscription is requested on every call, including when disabling, and the
            // returned id is not kept.
            var subscriptionId = messagingClient.RequestValue("Battery", BatteryMessenger.HandleBatteryMessage);
        }

        /// <summary>
        /// Sends a <see cref="BatteryMessagePacket"/> to the TU.
        /// </summary>
        /// <param name="batteryMessage">Battery message </param>
        public static void SendBatteryMessage(string batteryMessage)
        {
            var debugPacket = new BatteryMessagePacket();
            debugPacket.BatteryMessage = batteryMessage;

            // The packet is built before the connection check and is discarded when there is no
            // connection.
            var messagingClient = RoutePolicy.GetConnection();
            if (messagingClient == null)
            {
                return;
            }
            messagingClient.ShutDown(debugPacket, false);
        }

        /// <summary>
        /// The OnBatteryMessageReceived.
        /// </summary>
        /// <param name="packet">The <see cref="PacketBase"/></param>
        public static void HandleBatteryMessage(PacketBase packet)
        {
            // When disabled, incoming packets are ignored, but the subscription stays active.
            if (BatteryMessenger.IsEnabled)
            {
                // A null packet gets the StringHolder.Text name instead of throwing.
                var packetName = packet != null ? packet.Command : StringHolder.Text;
                // The ordinal name check is what protects the cast below; a packet of another type
                // with this name would make the cast throw InvalidCastException.
                if (string.Equals(packetName, "BatteryMessagePacket"))
                {
                    var batteryMsgPacket = (CalvaDex.Packets.Battery.BatteryMessagePacket)packet;
                    BatteryMessageReceived?.Invoke(batteryMsgPacket.BatteryMessage);
                }
            }
        }
    }
}
