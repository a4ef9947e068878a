/*
 * Client for the cloud device service. Each method builds a gRPC request from its arguments and
 * sends it through the cloud device command client of the shared RpcClientManager with a
 * delay-based cancellation token. It then maps the reply onto a Common result model or returns one
 * field of it. Listing and polling-status reads use 15 seconds; the yes/no checks and the polling
 * edit use 5. No method keeps state between calls, so they can be called in any order.
 */
using System;
using System.Threading.Tasks;
using Common.Models.APIResult;
using Common.Utils;
using UICore.Abstractions;
using UICore.Rpc;
using System.Linq;
using Common.Rpc.Grpc.Device;
using Google.Protobuf;

namespace UICore.DevicesIO
{
    public class RpcDeviceManager : IRpcDeviceManager
    {
        private readonly RpcClientManager rpcClientManager;

        public RpcDeviceManager(RpcClientManager rpcClientManager)
        {
            // Fails at construction, not at the first call, when no RpcClientManager is supplied.
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
        }

        /// <summary>
        /// Total is copied from the reply unchanged, and each returned device becomes a Dev in a
        /// new list.
        /// </summary>
        public async Task<GetDevsResult> LoadDevByPage(int pageIndex, int pageSize, string keyword)
        {
            // The token is passed as the call's cancellationToken, so when it fires gRPC abandons
            // the call and throws an RpcException with StatusCode.Cancelled.
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(15));
            var r = await rpcClientManager.GetCloudDeviceCommandClient()
                .LoadDevByPageAsync(new LoadDevByPageRequest
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    Keyword = keyword
                }, cancellationToken: cancelToken);

            return new GetDevsResult
            {
                Total = r.Total,
                Dev = r.Dev.Select(i => new Dev
                {
                    Devid = i.Devid,
                    ProjectId = i.GroupId,
                    Sn = i.Sn,
                    ProjectName = i.GroupName,
                    MacRaw = i.MacRaw,
                    Name = i.Name,
                    OnlineStatus = i.OnlineStatus,
                    IsOldDevice = i.IsOldDevice
                }).ToList()
            };
        }

        /// <summary>
        /// Returns only the reply's SerialPortLimit for the given device id and drops the rest of
        /// the reply.
        /// </summary>
        public async Task<int> LoadDevSP(string deviceId)
        {
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(15));
            var r = await rpcClientManager.GetCloudDeviceCommandClient()
                .LoadDevSPAsync(new LoadDevSPRequest { DeviceId = deviceId }, cancellationToken: cancelToken);
            return r.SerialPortLimit;
        }

        /// <summary>
        /// Reads the polling status for a device number; the result wraps the int unchanged.
        /// </summary>
        public async Task<GetDevicePollingStatusResult> GetDevicePollingStatus(string deviceNo)
        {
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(15));
            var r = await rpcClientManager.GetCloudDeviceCommandClient()
                .GetDevicePollingStatusAsync(new GetDevicePollingStatusRequest { DeviceNo = deviceNo },
                    cancellationToken: cancelToken);
            return new GetDevicePollingStatusResult { PollingStatus = r.PollingStatus };
        }

        /// <summary>
        /// The service answers with a CommandResult, so Ok() turns a nonzero State into an
        /// RpcInvokeExtensionException. On success the method returns nothing.
        /// </summary>
        public async Task AddDevice(long projectId, long? templateId, string mac, string sn, string name)
        {
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(15));
            await rpcClientManager.GetCloudDeviceCommandClient()
                .AddDeviceAsync(new AddDeviceRequest
                {
                    ProjectId = projectId,
                    TemplateId = templateId,
                    Mac = mac,
                    Sn = sn,
                    Name = name
                }, cancellationToken: cancelToken).Ok();
        }

        /// <summary>
        /// Sends the new polling status and returns the service's Result flag; its token uses 5
        /// seconds rather than the 15 of the listing calls.
        /// </summary>
        public async Task<bool> GetEditDevicePollingStatus(string deviceNo, int pollingStatus)
        {
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(5));
            var r = await rpcClientManager.GetCloudDeviceCommandClient()
                .GetEditDevicePollingStatusAsync(new GetEditDevicePollingStatusRequest
                {
                    DeviceNo = deviceNo,
                    PollingStatus = pollingStatus
                }, cancellationToken: cancelToken);
            return r.Result;
        }

        public async Task<GetTransGroupListResult> LoadGroupByPage(int pageIndex, int pageSize, string keyword)
        {
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(15));
            var r = await rpcClientManager.GetCloudDeviceCommandClient()
                .LoadGroupByPageAsync(new LoadGroupByPageRequest
                {
                    PageIndex = pageIndex,
                    PageSize = pageSize,
                    Keyword = keyword
                }, cancellationToken: cancelToken);
            // Same mapping pattern as LoadDevByPage but into an array, and every group field is
            // copied under its own name.
            return new GetTransGroupListResult
            {
                Total = r.Total,
                List = r.List.Select(i => new GetTransGroupListResultGroup
                {
                    Id = i.Id,
                    Name = i.Name,
                    Model = i.Model,
                    VirtualDeviceNo = i.VirtualDeviceNo,
                    Status = i.Status,
                    DeviceIdsCount = i.DeviceIdsCount,
                    PariDeviceIdsCount = i.PariDeviceIdsCount
                }).ToArray()
            };
        }

        /// <summary>
        /// This and the three checks below each send only a device id, use a 5-second token and
        /// return the reply's Result flag. Any RPC failure surfaces as an exception rather than as
        /// false.
        /// </summary>
        public async Task<bool> CheckDeviceTemplateSerialProtocol(string deviceId)
        {
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(5));
            var r = await rpcClientManager.GetCloudDeviceCommandClient()
                .CheckDeviceTemplateSerialProtocolAsync(new CheckDeviceTemplateSerialProtocolRequest
                {
                    DeviceId = deviceId
                }, cancellationToken: cancelToken);
            return r.Result;
        }

        public async Task<bool> CheckDeviceHasTemplate(string deviceId)
        {
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(5));
            var r = await rpcClientManager.GetCloudDeviceCommandClient()
                .CheckDeviceHasTemplateAsync(new CheckDeviceHasTemplateRequest
                {
                    DeviceId = deviceId
                }, cancellationToken: cancelToken);
            return r.Result;
        }

        public async Task<bool> CheckIsTransProtocol(string deviceId)
        {
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(5));
            var r = await rpcClientManager.GetCloudDeviceCommandClient()
                .CheckIsTransProtocolAsync(new CheckIsTransProtocolRequest
                {
                    DeviceId = deviceId
                }, cancellationToken: cancelToken);
            return r.Result;
        }

        public async Task<bool> CheckDeviceRegister(string deviceId)
        {
            var cancelToken = CancellationTokenSourceExtension.CreateDelayToken(TimeSpan.FromSeconds(5));
            var r = await rpcClientManager.GetCloudDeviceCommandClient()
                .CheckDeviceRegisterAsync(new CheckDeviceRegisterRequest
                {
                    DeviceId = deviceId
                }, cancellationToken: cancelToken);
            return r.Result;
        }
    }
}
