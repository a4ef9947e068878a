using Common.Rpc.Grpc.Device;
using LiteDB;

namespace ServiceCore.DataStoreage
{
    /// <summary>
    /// One stored virtual port: its name, its own port settings (none means the global ones) and
    /// its network end.
    /// </summary>
    public class VsPortModel
    {
        [BsonId]
        public string PortName { get; set; }
        public string Remark { get; set; }
        public string Mac { get; set; }
        public string AutoCreatSPFlag { get; set; }
        public int Index { get; set; }
        public bool? SimBaudRate { get; set; }
        public bool? SyncBaudRate { get; set; }
        public TerminalType Type { get; set; }
        public ChannelParamsModel Params { get; set; }

        public VsPortParams ToVsPortParams() => SimBaudRate == null ? null : new VsPortParams { SimBaudRate = SimBaudRate.Value, SyncBaudRate = SyncBaudRate ?? false };
    }
}
