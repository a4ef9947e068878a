/*
 * Serves LAN port commands over gRPC through RpcResult.Run, using VsPortManager for the ports and
 * GlobalSettingManager for the global channel params. Setting those params goes through the static
 * SetGlobalChannelParams, which the cloud service also calls: it stores the values, then pushes
 * them to the LAN ports and, when a cloud manager is given, to the cloud ports.
 */
using Common.Abstractions;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Device;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using ServiceCore.VsPortIO;
using System;
using System.Threading.Tasks;

namespace ServiceCore.Rpc
{
    /// <summary>
    /// The client's LAN port commands, answered by VsPortManager and GlobalSettingManager.
    /// </summary>
    internal class LanDeviceCommandService : LanDeviceCommand.LanDeviceCommandBase
    {
        private readonly ISimpleLogger logger;
        private readonly VsPortManager vsPortManager;
        private readonly GlobalSettingManager globalSettingManager;
        /// <summary>
        /// Held lazily, so the cloud manager is resolved only when a cloud-mode
        /// SetGlobalChannelParams needs it.
        /// </summary>
        private readonly Lazy<VsPortCloudManager> vsPortCloudManager;
        private readonly IModeManager modeManager;

        public LanDeviceCommandService(ISimpleLogger logger, VsPortManager vsPortManager, GlobalSettingManager globalSettingManager, Lazy<VsPortCloudManager> vsPortCloudManager, IModeManager modeManager)
        {
            this.modeManager = modeManager ?? throw new ArgumentNullException(nameof(modeManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.vsPortManager = vsPortManager ?? throw new ArgumentNullException(nameof(vsPortManager));
            this.globalSettingManager = globalSettingManager ?? throw new ArgumentNullException(nameof(globalSettingManager));
            this.vsPortCloudManager = vsPortCloudManager;
        }

        public override Task<CommandResult> AddVsPortChannel(VsPortChannelRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            vsPortManager.AddVsPort(VsPortManager.ToModel(request.VsPortName, request.Remark, request.Mac, request.AutoCreatSPFlag, request.Index, request.VsPortParams, request.SocketParams)));

        /// <summary>
        /// An empty NewVsPortName keeps the current name, so editing "COM5" without a new name
        /// rebuilds its model as "COM5"; the index passed to ToModel is 0.
        /// </summary>
        public override Task<CommandResult> EditVsPortChannel(EditVsPortChannelRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            vsPortManager.EditVsPort(request.VsPortName, VsPortManager.ToModel(string.IsNullOrEmpty(request.NewVsPortName) ? request.VsPortName : request.NewVsPortName, request.Remark, request.Mac, request.AutoCreatSPFlag, 0, request.VsPortParams, request.SocketParams)));

        public override Task<CommandResult> DeleteVsPortChannelByNames(DeleteVsPortChannelByNamesRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            vsPortManager.DeleteVsPorts(request.Names.List));

        public override Task<CommandResult> QueryVsPortsByPage(QueryVsPortsByPageRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
        {
            var (total, data) = vsPortManager.QueryByPage(request.PageIndex, request.PageSize);
            return Task.FromResult<Google.Protobuf.IMessage>(new QueryVsPortsByPageRequestResult { TotalCount = total, Data = { data } });
        });

        /// <summary>
        /// MACs match case-insensitively, so "AA-BB" finds a port stored as "aa-bb".
        /// </summary>
        public override Task<CommandResult> QueryVsPortsByMac(QueryVsPortsByMacRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            Task.FromResult<Google.Protobuf.IMessage>(new QueryVsPortsByMacRequestResult { Data = { vsPortManager.Query(p => string.Equals(p.Mac, request.Mac, StringComparison.OrdinalIgnoreCase)) } }));

        public override Task<CommandResult> ResetCounter(ResetCounterRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
        {
            // Runs synchronously, so the result carries no Data.
            vsPortManager.ResetCounter(request.Names.List);
            return Task.CompletedTask;
        });

        /// <summary>
        /// Outside cloud mode null is passed, the Lazy is never evaluated, and only LAN ports get
        /// the new params.
        /// </summary>
        public override Task<CommandResult> SetGlobalChannelParams(SetGlobalChannelParamsRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            SetGlobalChannelParams(globalSettingManager, vsPortManager, modeManager.CheckCloudMode() ? vsPortCloudManager.Value : null, request));

        public override Task<CommandResult> GetGlobalChannelParams(Empty request, ServerCallContext context) => RpcResult.Run(logger, () =>
        {
            var p = globalSettingManager.GetGlobalChannelParams();
            // All five stored values are copied into the same model type that the set rpc uses.
            return Task.FromResult<Google.Protobuf.IMessage>(new SetGlobalChannelParamsRpcModel { PackageTime = p.PackageTime, PackageLength = p.PackageLength, SimBaudRate = p.SimBaudRate, SyncBaudRate = p.SyncBaudRate, KeepAlive = p.KeepAlive });
        });

        /// <summary>
        /// Stores the new global params, then hands them to the live channels (the cloud ones only
        /// run in cloud mode).
        /// </summary>
        internal static async Task SetGlobalChannelParams(GlobalSettingManager globalSettingManager, VsPortManager vsPortManager, VsPortCloudManager vsPortCloudManager, SetGlobalChannelParamsRequest request)
        {
            // Storing comes first, so if it throws no live channel is changed; the values are then
            // read back, which means the channels get what was stored rather than the raw request.
            await globalSettingManager.SetGlobalChannelParams(request);
            var global = globalSettingManager.GetGlobalChannelParams();
            vsPortManager.ChangeGlobalChannelParams(global);
            // A null cloud manager means only the LAN ports are updated.
            vsPortCloudManager?.ChangeGlobalChannelParams(global);
        }
    }
}
