using System;

namespace ServiceCore.DataStoreage
{
    /// <summary>
    /// The global channel settings, applied to every port that has none of its own.
    /// </summary>
    public class ChannelParams : ICloneable
    {
        public int PackageTime { get; set; }
        public int PackageLength { get; set; }
        public bool SimBaudRate { get; set; }
        public bool SyncBaudRate { get; set; }
        public bool KeepAlive { get; set; }

        public object Clone() => MemberwiseClone();
    }
}
