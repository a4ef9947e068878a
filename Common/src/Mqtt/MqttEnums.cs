namespace Common
{
    /// <summary>
    /// What a device topic carries. A_T and change_mode are the transparent-mode data and the
    /// work-mode switch of a device's serial port.
    /// </summary>
    public enum MqttFunc
    {
        Transmission,
        Heart,
        Edge,
        MAC,
        AT,
        Position,
        Device,
        A_T,
        change_mode
    }

    /// <summary>
    /// Up is device to cloud, Down cloud to device; App2Device and Device2App are the
    /// transparent-mode directions between this program and a device.
    /// </summary>
    public enum MqttDirection
    {
        Up,
        Down,
        App2Device,
        Device2App
    }

    public enum MqttAppFunc
    {
        Status,
        Data
    }
}
