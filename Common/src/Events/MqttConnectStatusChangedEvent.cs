/*
 * Prism event that broadcasts a change in the MQTT connection status, carrying the new
 * MqttConnectedStatus value to its subscribers.
 */
using Prism.Events;

namespace Common.Events
{
    public class MqttConnectStatusChangedEvent : PubSubEvent<MqttConnectStatusChangedEventArgs>
    {
    }

    public class MqttConnectStatusChangedEventArgs
    {
        public MqttConnectStatusChangedEventArgs(MqttConnectedStatus mqttConnectedStatus)
        {
            MqttConnectedStatus = mqttConnectedStatus;
        }

        public MqttConnectedStatus MqttConnectedStatus { get; }
    }
}
