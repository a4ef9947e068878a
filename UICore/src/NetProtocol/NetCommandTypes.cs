namespace UICore.NetProtocol
{
    /// <summary>
    /// Kind of reply to a network-protocol frame: a 4-byte status (OK, or ERR for a wrong
    /// password), the 130-byte settings (Query), or anything else (Raw). All accepts any kind.
    /// </summary>
    public enum NetCommandResultType
    {
        All,
        OK,
        ERR,
        Query,
        Raw
    }

    /// <summary>
    /// Command bytes of the network-protocol frame (byte 2 of the frame UdpSocketDeviceManager
    /// builds). Query reads the device back after a write, QueryPortsParams reads the basic and
    /// port blocks (130 bytes), SetBasicParams writes the 67-byte basic block and SetPortsParams
    /// the 63-byte port block.
    /// </summary>
    public static class NetCmdSetBasicType
    {
        public const byte Query = 0x02;
        public const byte QueryPortsParams = 0x03;
        public const byte SetBasicParams = 0x05;
        public const byte SetPortsParams = 0x06;
    }
}
