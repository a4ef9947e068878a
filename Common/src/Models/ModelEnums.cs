using System;

namespace Common.Models
{
    /// <summary>
    /// State of a virtual port, as VsPortRpcModel.SerialStatus carries it.
    /// </summary>
    public enum SerialStatus
    {
        Stop = 0,
        Stoped = Stop,
        Running = 1
    }

    /// <summary>
    /// State of a channel's network end, as VsPortRpcModel.NetStatus carries it.
    /// </summary>
    public enum IoChannelStatus
    {
        Disconnected = 0,
        DisConnected = Disconnected,
        Listening = 1,
        Connected = 2,
        Connecting = 3
    }

    public enum DeviceStatus
    {
        Offline,
        Online
    }

    /// <summary>
    /// Which fields of a port an IoChannelChangedOriginalData event changed.
    /// </summary>
    [Flags]
    public enum IoChannelChangedOriginalDataType
    {
        SerialStatus = 1,
        SerialParams = 1 << 1,
        LinkedSoftware = 1 << 2,
        NetStatus = 1 << 3,
        NetReceived = 1 << 4,
        ConnectedClientCount = 1 << 5,
        SerialReceived = 1 << 6,
        DeviceStatus = 1 << 7,
        DeviceStatusChanged = 1 << 8,
        Temperature = 1 << 9,
        Humidity = 1 << 10,
        Appversion = 1 << 11,
        Sn = 1 << 12,
        RestTime = 1 << 13
    }
}
