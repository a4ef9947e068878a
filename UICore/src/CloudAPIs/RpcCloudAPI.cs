/*
 * Wraps the cloud device gRPC command client from the RpcClientManager. Each method turns its
 * arguments into a request message and maps the reply into the application's result models. Every
 * call passes the caller's token through unchanged. Each call fetches the client again through
 * GetCloudDeviceCommandClient, so no client reference is held between calls. Device lists,
 * templates and trans groups are mapped field by field here, while projects are converted by the
 * FromRpc extension.
 */
using Common.Models.APIResult;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UICore.Rpc;
using System.Linq;
using Common.Rpc.Grpc.Device;
using Common;
using Common.Models;
using Common.Rpc;

namespace UICore.CloudAPIs
{
    public class RpcCloudAPI
    {
        /// <summary>
        /// Shared by every method. The constructor guarantees it is never null.
        /// </summary>
        private readonly RpcClientManager rpcClientManager;

        public RpcCloudAPI(RpcClientManager rpcClientManager)
        {
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
        }

        /// <summary>
        /// An omitted seek sends an empty keyword, and a null projectId is forwarded as is. Total
        /// comes from the reply, not from the list length, so it can exceed the number of mapped
        /// items.
        /// </summary>
        public async Task<GetAllDeviceList> GetAllDeviceListAsync(string token, bool getTrans, long? projectId, string seek = "")
        {
            var result = await this.rpcClientManager.GetCloudDeviceCommandClient().CloudApi_GetAllDeviceListAsync(new CloudApi_GetAllDeviceListRequest
            {
                Token = token,
                Keyword = seek,
                ProjectId = projectId,
                GetTrans = getTrans,
            });

            return new GetAllDeviceList
            {
                Total = result.Total,
                List = result.List.Select(i => new GetAllDeviceList.ListClass
                {
                    Devid = i.Devid,
                    Name = i.Name,
                    GroupId = i.GroupId,
                    GroupName = i.GroupName,
                    MacRaw = i.MacRaw,
                    OnlineStatus = i.OnlineStatus,
                }).ToList(),
            };
        }

        /// <summary>
        /// Id defaults to null, and seek to an empty keyword, so callers can omit both.
        /// </summary>
        public async Task<GetAllProjectsResult> GetAllProjectsAsync(string token, int queryGroupListStatus, long? id = null, string seek = "")
        {
            var result = await this.rpcClientManager.GetCloudDeviceCommandClient().CloudApi_GetAllProjectsAsync(new CloudApi_GetAllProjectsRequest
            {
                Token = token,
                QueryGroupListStatus = queryGroupListStatus,
                Keyword = seek,
                Id = id,
            });

            // Mapping to GetAllProjectsResult is done by the FromRpc extension on the reply type,
            // not here.
            return result.FromRpc();
        }

        public async Task<GetDeviceTemplResult> GetDeviceTempl(string token, long projectId)
        {
            var result = await this.rpcClientManager.GetCloudDeviceCommandClient().CloudApi_GetDeviceTemplAsync(new CloudApi_GetDeviceTemplRequest
            {
                Token = token,
                ProjectId = projectId,
            });

            return new GetDeviceTemplResult
            {
                List = result.List.Select(i => new TemplateList
                {
                    Id = i.Id,
                    TemplateName = i.TemplateName,
                }).ToArray(),
            };
        }

        /// <summary>
        /// The groupIp argument feeds the request's GroupIp field. pageNo and pageSize are passed
        /// through without checks.
        /// </summary>
        public async Task<GetTransGroupResult> GetTransGroup(string token, long groupIp, long pageNo, long pageSize)
        {
            var result = await this.rpcClientManager.GetCloudDeviceCommandClient().CloudApi_GetTransGroupAsync(new CloudApi_GetTransGroupRequest()
            {
                Token = token,
                GroupIp = groupIp,
                PageNo = pageNo,
                PageSize = pageSize,
            });

            return new GetTransGroupResult()
            {
                Id = result.Id,
                Name = result.Name,
                Model = result.Model,
                VirtualDeviceNo = result.VirtualDeviceNo,
                Status = result.Status,
                DeviceIdsInfo = new GetTransGroupResultDeviceIdsInfo()
                {
                    Total = result.DeviceIdsInfo.Total,
                    List = result.DeviceIdsInfo.List.Select(i => new GetTransGroupResultPariDeviceIdsInfo()
                    {
                        DeviceNo = i.DeviceNo,
                        DeviceName = i.DeviceName
                    }).ToArray()
                }
            };
        }

        /// <summary>
        /// deviceIds is packed into a ListOfStrings through AppendArray. The method only ever
        /// returns true once the awaited call and its Ok() check finish. Anything they throw
        /// propagates to the caller instead of becoming false.
        /// </summary>
        public async Task<bool> AddTransGroup(string token, string name, long orgId, string[] deviceIds)
        {
            await this.rpcClientManager.GetCloudDeviceCommandClient().CloudApi_AddTransGroupAsync(new CloudApi_AddTransGroupRequest()
            {
                Token = token,
                Name = name,
                OrgId = orgId,
                DeviceIds = new Common.Rpc.Grpc.Common.ListOfStrings().AppendArray(deviceIds),
            }).Ok();

            return true;
        }
    }
}
