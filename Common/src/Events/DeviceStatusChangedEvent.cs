/*
 * Prism event that broadcasts a device's MQTT message status together with its serial and display
 * name.
 */
using Prism.Events;

namespace Common.Events
{
    public class DeviceStatusChangedEvent : PubSubEvent<DeviceStatusChangedEventArgs>
    {
    }

    public class DeviceStatusChangedEventArgs
    {
        public DeviceStatusChangedEventArgs(string deviceId, string deviceName, DeviceMqttMessageStatus status)
        {
            // The deviceId argument is exposed as Sn.
            Sn = deviceId;
            DeviceName = deviceName;
            Status = status;
        }

        public string Sn { get; }
        public string DeviceName { get; }
        public DeviceMqttMessageStatus Status { get; }
    }
}
