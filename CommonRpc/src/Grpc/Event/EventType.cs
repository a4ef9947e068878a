namespace Common.Rpc.Grpc.Event
{
    /// <summary>
    /// Codes of the service events the client compares with ServiceEventArgs.EventType.
    /// </summary>
    public static class EventType
    {
        public const int WebAccessError = 6;
        public const int UpdateUtToken = 0xC;
    }
}
