/*
 * Serves the client's cloud-side commands over gRPC. Each unary rpc wraps its work in
 * RpcResult.Run, which packs the typed reply or turns a thrown exception into a State code, so a
 * failure reaches the client as a result and not as a gRPC error. Port commands go to
 * VsPortCloudManager. Device and cloud queries go to IDeviceManager and CloudAPI, using the uid
 * and token of the signed-in user that User() reads from IUserManager. The streaming
 * AddSingleVsPortChannel keeps the sessions map filled while a session's port exists, and
 * CheckSingelVsPortCreated and GetSingelVsPort find a session's port by index through that map
 * alone.
 */
using Common.Abstractions;
using Common.CloudAPIs;
using Common.Models.APIResult;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Device;
using Google.Protobuf;
using Grpc.Core;
using ServiceCore.DataStoreage;
using ServiceCore.VsPortIO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ServiceCore.Rpc
{
    /// <summary>
    /// The client's cloud commands: the cloud ports (VsPortCloudManager), the single-port
    /// sessions, and the device and cloud calls made with the signed-in user. The rpcs without a
    /// caller (CloudApi_GetAllDevGroups, GetGlobalChannelParams, Get/SetSerial2SerialDeviceSetting)
    /// stay unimplemented.
    /// </summary>
    internal class CloudDeviceCommandService : CloudDeviceCommand.CloudDeviceCommandBase
    {
        /// <summary>
        /// The template protocol type (getDeviceTemplateProtocolType) of a serial protocol.
        /// </summary>
        private const int SERIAL_PROTOCOL_TYPE = 1;

        private readonly ISimpleLogger logger;
        private readonly VsPortCloudManager vsPortCloudManager;
        private readonly VsPortManager vsPortManager;
        private readonly GlobalSettingManager globalSettingManager;
        private readonly IDeviceManager deviceManager;
        private readonly IUserManager userManager;
        private readonly CloudAPI cloudAPI;

        /// <summary>
        /// The port of each open session by the device serial-port index it was opened for.
        /// </summary>
        private readonly ConcurrentDictionary<int, string> sessions = new ConcurrentDictionary<int, string>();

        /// <summary>
        /// Every dependency is required, so a null one fails construction with
        /// ArgumentNullException instead of failing at the first call.
        /// </summary>
        public CloudDeviceCommandService(ISimpleLogger logger, VsPortCloudManager vsPortCloudManager, VsPortManager vsPortManager, GlobalSettingManager globalSettingManager, IDeviceManager deviceManager, IUserManager userManager, CloudAPI cloudAPI)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.vsPortCloudManager = vsPortCloudManager ?? throw new ArgumentNullException(nameof(vsPortCloudManager));
            this.vsPortManager = vsPortManager ?? throw new ArgumentNullException(nameof(vsPortManager));
            this.globalSettingManager = globalSettingManager ?? throw new ArgumentNullException(nameof(globalSettingManager));
            this.deviceManager = deviceManager ?? throw new ArgumentNullException(nameof(deviceManager));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this.cloudAPI = cloudAPI ?? throw new ArgumentNullException(nameof(cloudAPI));
        }

        /// <summary>
        /// Builds the model the same way as the LAN AddVsPortChannel but adds the port to the cloud
        /// manager; no reply message is returned, so the result's Data stays empty.
        /// </summary>
        public override Task<CommandResult> AddVsPortChannel(VsPortChannelRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            vsPortCloudManager.AddVsPort(VsPortManager.ToModel(request.VsPortName, request.Remark, request.Mac, request.AutoCreatSPFlag, request.Index, request.VsPortParams, request.SocketParams)));

        /// <summary>
        /// One session per call. CreatePort makes the session's port, listed but not stored, and
        /// answers Created, then CreatSuccess, or the State of the error, which ends the session.
        /// LinkRemote and UnlinkRemote start and stop the port's cloud end (Link, Unlink). Every
        /// Ping is answered, so the client hears from the service each second. DeletePort, or the
        /// client going away, ends the session: its port goes, and Stop is the last answer.
        /// </summary>
        public override async Task AddSingleVsPortChannel(IAsyncStreamReader<AddSingleVsPortChannelRequest> requestStream, IServerStreamWriter<CommandResult> responseStream, ServerCallContext context)
        {
            // portName stays null until a CreatePort succeeds, and that null is how both the error
            // handler and the cleanup tell a session that owns a port from one that does not.
            string portName = null;
            var index = 0;
            // Plain answers carry only a State; errors are written separately so they can also
            // carry their message.
            Task Answer(AddVsPortChannelState state) => responseStream.WriteAsync(new CommandResult { State = (int)state });
            try
            {
                // Reading stops when the client ends its stream or sends DeletePort; DeletePort
                // gets no answer of its own, and the cleanup below answers it.
                while (await requestStream.MoveNext() && requestStream.Current.Type != AddSingleVsPortChannelRequestType.DeletePort)
                {
                    var request = requestStream.Current;
                    try
                    {
                        switch (request.Type)
                        {
                            case AddSingleVsPortChannelRequestType.Ping:
                                await Answer(AddVsPortChannelState.Created);
                                break;
                            case AddSingleVsPortChannelRequestType.CreatePort:
                                var open = request.Param.Unpack<MqttClient2VsPortChannelRequest>();
                                // Created is written before AddVsPort runs, so a failing AddVsPort
                                // leaves the client with Created followed by an error State.
                                await Answer(AddVsPortChannelState.Created);
                                await vsPortCloudManager.AddVsPort(new VsPortModel { PortName = open.PortName, Index = request.Index, Type = TerminalType.MqttClient, Params = ChannelParamsModel.FromRpc(open) }, session: true);
                                (portName, index) = (open.PortName, request.Index);
                                // The name and index are recorded only after AddVsPort returns, so
                                // a failed create leaves portName null and gives the cleanup
                                // nothing to delete; a later session for the same index overwrites
                                // this entry.
                                sessions[index] = portName;
                                await Answer(AddVsPortChannelState.CreatSuccess);
                                break;
                            case AddSingleVsPortChannelRequestType.LinkRemote:
                                // Remote params are used only when Param packs an
                                // MqttClient2VsPortChannelRequest; a missing or differently typed
                                // Param passes null to LinkSessionPort.
                                var remote = request.Param?.Is(MqttClient2VsPortChannelRequest.Descriptor) == true ? ChannelParamsModel.FromRpc(request.Param.Unpack<MqttClient2VsPortChannelRequest>()) : null;
                                await vsPortCloudManager.LinkSessionPort(portName, remote);
                                await Answer(AddVsPortChannelState.Link);
                                break;
                            case AddSingleVsPortChannelRequestType.UnlinkRemote:
                                await vsPortCloudManager.UnlinkSessionPort(portName);
                                await Answer(AddVsPortChannelState.Unlink);
                                break;
                            default:
                                // Any other request type becomes NotSupportedException, which
                                // StateOf answers as RPC_ERRORCODE_NOT_SUPPORTED.
                                throw new NotSupportedException(request.Type.ToString());
                        }
                    }
                    catch (Exception ex) when (ex is not RpcException)
                    {
                        // A failed command is answered with its State and message instead of
                        // ending the stream; an RpcException skips this handler and ends the
                        // session through the outer catch.
                        logger.Warning(ex.Message, nameof(CloudDeviceCommandService), ex);
                        await responseStream.WriteAsync(new CommandResult { State = RpcResult.StateOf(ex), Error = ex.Message });
                        // Before any port exists, a failure ends the session. For example, a
                        // CreatePort whose AddVsPort throws VirtualPortExistException is answered
                        // with RPC_COMMAND_FAILS_PORT_EXIST, the loop stops, and only Stop
                        // follows. Once a port exists, errors are answered and the session goes
                        // on.
                        if (portName == null)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reaching here means the stream itself failed, for example because the client
                // cancelled; this is logged only at verbose level, and the cleanup still runs.
                logger.Verbose($"session of {portName} ends: {ex.Message}", nameof(CloudDeviceCommandService));
            }
            if (portName != null)
            {
                // The pair overload removes the entry only while the index still maps to this
                // session's port name, so an entry that a newer session wrote for the same index
                // survives.
                sessions.TryRemove(new KeyValuePair<int, string>(index, portName));
                try
                {
                    // A failed delete is logged and swallowed so that the Stop answer is still
                    // attempted.
                    await vsPortCloudManager.DeleteVsPorts(new[] { portName });
                }
                catch (Exception ex)
                {
                    logger.Warning(ex.Message, nameof(CloudDeviceCommandService), ex);
                }
            }
            // Stop is skipped once the call is cancelled, because the client has gone and cannot
            // receive it.
            if (!context.CancellationToken.IsCancellationRequested)
            {
                await Answer(AddVsPortChannelState.Stop);
            }
        }

        /// <summary>
        /// Reports only whether a live session holds the index, not whether VsPortCloudManager
        /// lists a port for it.
        /// </summary>
        public override Task<CommandResult> CheckSingelVsPortCreated(CheckSingelVsPortCreatedRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            Task.FromResult<IMessage>(new CheckSingelVsPortCreatedRequestResult { Created = sessions.ContainsKey(request.Index) }));

        /// <summary>
        /// Both misses throw KeyNotFoundException, which RpcResult answers as
        /// RPC_COMMAND_FAILS_DEVICE_NOTFOUND: either no session holds the index, or the session's
        /// port is no longer listed by the cloud manager.
        /// </summary>
        public override Task<CommandResult> GetSingelVsPort(GetSingelVsPortRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            Task.FromResult<IMessage>(sessions.TryGetValue(request.Index, out var name)
                ? vsPortCloudManager.Query(p => p.PortName == name).FirstOrDefault() ?? throw new KeyNotFoundException($"{name} not found.")
                : throw new KeyNotFoundException($"no port of index {request.Index}.")));

        public override Task<CommandResult> DeleteVsPortChannelByNames(DeleteVsPortChannelByNamesRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            vsPortCloudManager.DeleteVsPorts(request.Names.List));

        public override Task<CommandResult> QueryVsPortsByPage(QueryVsPortsByPageRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
        {
            // The total and the page's items come back together from the manager and are copied
            // into the reply unchanged.
            var (total, data) = vsPortCloudManager.QueryByPage(request.PageIndex, request.PageSize);
            return Task.FromResult<IMessage>(new QueryVsPortsByPageRequestResult { TotalCount = total, Data = { data } });
        });

        /// <summary>
        /// A port matches when its Params.DeviceId is among the requested serial numbers; a port
        /// without Params is tested as a null id.
        /// </summary>
        public override Task<CommandResult> QueryVsPortsBySn(QueryVsPortsBySnRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            Task.FromResult<IMessage>(new QueryVsPortsBySnRequestResult { Data = { vsPortCloudManager.Query(p => request.Sns.List.Contains(p.Params?.DeviceId)) } }));

        public override Task<CommandResult> ResetCounter(ResetCounterRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
        {
            // Resetting runs synchronously, so the completed task selects the Func<Task> overload
            // and the reply carries no Data.
            vsPortCloudManager.ResetCounter(request.Names.List);
            return Task.CompletedTask;
        });

        /// <summary>
        /// Shares the LAN service's logic but always passes this cloud manager, whereas the LAN rpc
        /// passes it only in cloud mode.
        /// </summary>
        public override Task<CommandResult> SetGlobalChannelParams(SetGlobalChannelParamsRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
            LanDeviceCommandService.SetGlobalChannelParams(globalSettingManager, vsPortManager, vsPortCloudManager, request));

        public override Task<CommandResult> CloudApi_GetAllDeviceList(CloudApi_GetAllDeviceListRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
        {
            // User() throws InvalidOperationException when nobody is signed in, and RpcResult
            // answers that as the general RPC_COMMAND_FAILS before any cloud call is made.
            var user = User();
            // A null Keyword is sent to the cloud as an empty string.
            var r = await cloudAPI.GetAllDeviceListAsync(user.Uid, user.UToken, request.GetTrans, request.ProjectId, request.Keyword ?? string.Empty);
            // Null strings and a null list are replaced by empty ones, because Google.Protobuf
            // string fields reject null assignments.
            return new CloudApi_GetAllDeviceListRequestResult
            {
                Total = r.Total,
                List = { (r.List ?? new List<GetAllDeviceList.ListClass>()).Select(d => new CloudApi_GetAllDeviceList_Device { Devid = d.Devid ?? string.Empty, Name = d.Name ?? string.Empty, GroupId = d.GroupId, GroupName = d.GroupName ?? string.Empty, MacRaw = d.MacRaw, OnlineStatus = d.OnlineStatus }) }
            };
        });

        public override Task<CommandResult> CloudApi_GetAllProjects(CloudApi_GetAllProjectsRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
        {
            var user = User();
            // The cloud result is converted into the reply by its ToRpc extension, and a null
            // Keyword is sent as empty.
            return (await cloudAPI.GetAllProjectsAndGroupsAsync(user.Uid, user.UToken, request.QueryGroupListStatus, request.Id, request.Keyword ?? string.Empty)).ToRpc();
        });

        public override Task<CommandResult> CloudApi_GetDeviceTempl(CloudApi_GetDeviceTemplRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
        {
            var user = User();
            var r = await cloudAPI.GetAllDeviceTempl(user.Uid, user.UToken, request.ProjectId);
            // A null template list gives an empty reply list instead of an error.
            return new CloudApi_GetDeviceTemplResult { List = { (r.List ?? Array.Empty<TemplateList>()).Select(t => new CloudApi_TemplateList { Id = t.Id, TemplateName = t.TemplateName ?? string.Empty }) } };
        });

        public override Task<CommandResult> CloudApi_GetTransGroup(CloudApi_GetTransGroupRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
        {
            var user = User();
            var r = await cloudAPI.GetTransGroup(user.Uid, user.UToken, request.GroupIp, request.PageNo, request.PageSize);
            // The local ToRpc turns a null array into an empty sequence, so both the paired list
            // and the nested DeviceIdsInfo list stay valid.
            static IEnumerable<CloudApi_GetTransGroup_PariDeviceIdsInfo> ToRpc(GetTransGroupResultPariDeviceIdsInfo[] list) =>
                (list ?? Array.Empty<GetTransGroupResultPariDeviceIdsInfo>()).Select(i => new CloudApi_GetTransGroup_PariDeviceIdsInfo { DeviceNo = i.DeviceNo ?? string.Empty, DeviceName = i.DeviceName ?? string.Empty });
            // A missing DeviceIdsInfo still yields a nested message, with Total 0 and an empty
            // list.
            return new CloudApi_GetTransGroupRequestResult
            {
                Id = r.Id,
                Name = r.Name ?? string.Empty,
                Model = r.Model,
                VirtualDeviceNo = r.VirtualDeviceNo ?? string.Empty,
                Status = r.Status,
                DeviceIdsCount = r.DeviceIdsCount,
                PariDeviceIdsCount = r.PariDeviceIdsCount,
                DeviceIdsInfo = new CloudApi_GetTransGroup_DeviceIdsInfo { Total = r.DeviceIdsInfo?.Total ?? 0, List = { ToRpc(r.DeviceIdsInfo?.List) } },
                PariDeviceIdsInfo = { ToRpc(r.PariDeviceIdsInfo) }
            };
        });

        public override Task<CommandResult> CloudApi_AddTransGroup(CloudApi_AddTransGroupRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
        {
            var user = User();
            // The repeated DeviceIds are copied into an array for the cloud call; what that call
            // returns decides which RpcResult.Run overload applies.
            return cloudAPI.AddTransGroup(user.Uid, user.UToken, request.Name, request.OrgId, request.DeviceIds.List.ToArray());
        });

        public override Task<CommandResult> AddDevice(AddDeviceRequest request, ServerCallContext context) => RpcResult.Run(logger, () =>
        {
            var user = User();
            return deviceManager.AddDevice(user.Uid, user.UToken, request.ProjectId, request.TemplateId, request.Mac, request.Sn, request.Name);
        });

        public override Task<CommandResult> GetEditDevicePollingStatus(GetEditDevicePollingStatusRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
        {
            var user = User();
            return new GetEditDevicePollingStatusRequestResult { Result = await deviceManager.GetEditDevicePollingStatus(user.Uid, user.UToken, request.DeviceNo, request.PollingStatus) };
        });

        /// <summary>
        /// The reply's GroupId and GroupName carry the device's project, as the client reads them.
        /// </summary>
        public override Task<CommandResult> LoadDevByPage(LoadDevByPageRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
        {
            // Sign-in is only required here, not passed on, because LoadDevByPage receives no uid
            // or token.
            User();
            var r = await deviceManager.LoadDevByPage(request.PageIndex, request.PageSize, request.Keyword ?? string.Empty);
            return new LoadDevByPageRequestResult
            {
                Total = r.Total,
                Dev = { r.Dev.Select(d => new LoadDevByPageDev { Devid = d.Devid ?? string.Empty, GroupId = d.ProjectId, Sn = d.Sn ?? string.Empty, GroupName = d.ProjectName ?? string.Empty, MacRaw = d.MacRaw, Name = d.Name ?? string.Empty, OnlineStatus = d.OnlineStatus, IsOldDevice = d.IsOldDevice }) }
            };
        });

        /// <summary>
        /// A device that cannot be loaded gives SerialPortLimit 0 instead of an error.
        /// </summary>
        public override Task<CommandResult> LoadDevSP(LoadDevSPRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
            new LoadDevSPRequestResult { SerialPortLimit = (await LoadDevice(request.DeviceId))?.SerialPortLimit ?? 0 });

        public override Task<CommandResult> GetDevicePollingStatus(GetDevicePollingStatusRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
        {
            var user = User();
            // A null status reply gives PollingStatus 0.
            return new GetDevicePollingStatusRequestResult { PollingStatus = (await deviceManager.GetDevicePollingStatus(user.Uid, user.UToken, request.DeviceNo))?.PollingStatus ?? 0 };
        });

        public override Task<CommandResult> LoadGroupByPage(LoadGroupByPageRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
        {
            var user = User();
            // Groups come from the cloud API's trans-group list, not from the device manager; null
            // strings and a null list become empty for protobuf.
            var r = await cloudAPI.GetTransGroupList(user.Uid, user.UToken, request.PageIndex, request.PageSize, request.Keyword ?? string.Empty);
            return new LoadGroupByPageRequestResult
            {
                Total = r.Total,
                List = { (r.List ?? Array.Empty<GetTransGroupListResultGroup>()).Select(g => new LoadGroupByPageList { Id = g.Id, Name = g.Name ?? string.Empty, Model = g.Model, VirtualDeviceNo = g.VirtualDeviceNo ?? string.Empty, Status = g.Status, DeviceIdsCount = g.DeviceIdsCount, PariDeviceIdsCount = g.PariDeviceIdsCount }) }
            };
        });

        public override Task<CommandResult> CheckDeviceTemplateSerialProtocol(CheckDeviceTemplateSerialProtocolRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
        {
            var user = User();
            // True only when the protocol type equals SERIAL_PROTOCOL_TYPE (1); any other value,
            // for example 2, gives false.
            return new CheckDeviceTemplateSerialProtocolRequestResult { Result = await cloudAPI.GetDeviceTemplateProtocolType(user.Uid, user.UToken, request.DeviceId) == SERIAL_PROTOCOL_TYPE };
        });

        /// <summary>
        /// IsTransProtocol must be exactly 1, and a missing device gives false.
        /// </summary>
        public override Task<CommandResult> CheckIsTransProtocol(CheckIsTransProtocolRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
            new CheckIsTransProtocolRequestResult { Result = (await LoadDevice(request.DeviceId))?.IsTransProtocol == 1 });

        /// <summary>
        /// A missing device gives a null TemplateId and so false, the same answer as a device
        /// without a template.
        /// </summary>
        public override Task<CommandResult> CheckDeviceHasTemplate(CheckDeviceHasTemplateRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
            new CheckDeviceHasTemplateRequestResult { Result = (await LoadDevice(request.DeviceId))?.TemplateId != null });

        /// <summary>
        /// A device counts as registered once the MQTT connection knows it.
        /// </summary>
        public override Task<CommandResult> CheckDeviceRegister(CheckDeviceRegisterRequest request, ServerCallContext context) => RpcResult.Run(logger, async () =>
            new CheckDeviceRegisterRequestResult { Result = await deviceManager.IsDeviceRegistered(request.DeviceId) });

        /// <summary>
        /// Every user-bound rpc goes through here, and the thrown exception's type maps to the
        /// general failure State in RpcResult.StateOf.
        /// </summary>
        private ILoggedUser User() => userManager.CurrentUser ?? throw new InvalidOperationException("No user is signed in.");

        private async Task<Device> LoadDevice(string deviceId)
        {
            // Sign-in is checked before the device manager is asked, even though the lookup takes
            // only the device id; a null reply or a null Device returns null, which each caller
            // turns into its own default.
            User();
            return (await deviceManager.LoadDevSP(deviceId))?.Device;
        }
    }
}
