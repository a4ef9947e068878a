namespace Common.Rpc.Grpc.Common
{
    /// <summary>
    /// Kinds of report a single cloud channel session hands to its view (SingleChannelArgs.Type).
    /// </summary>
    public static class SingleChannelRequest
    {
        public static class Types
        {
            public static class Type
            {
                // The session reports a linked remote as AddVsPortChannelState.Link.
                public const int Start = (int)global::Common.Rpc.Grpc.Command.AddVsPortChannelState.Link;
                // No state of the service carries this value.
                public const int Error = -1;
            }
        }
    }
}
