/*
 * Connection state of the broker link, and online state of a cloud device.
 */
namespace Common.Events
{
    public enum MqttConnectedStatus
    {
        Disconnected,
        Connected
    }

    public enum DeviceMqttMessageStatus
    {
        Offline,
        Online
    }
}
