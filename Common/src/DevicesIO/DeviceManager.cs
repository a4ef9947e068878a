/*
 * Serves device operations for the signed-in user by calling two collaborators. Cloud queries go
 * to CloudAPI, and most of them read the current user's Uid and UToken from IUserManager at the
 * moment of each call. Registration, AT commands and raw publishes go to IMqttManager. Most
 * methods hand back the underlying task unchanged. A few add logic of their own: computing a
 * paging offset, merging the physical and virtual serial lists, and fetching transfer groups in up
 * to two passes.
 */
using Common.Abstractions;
using Common.CloudAPIs;
using Common.Configurations;
using Common.Exceptions;
using Common.Models.APIResult;
using Common.Utils;
using Common.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Common.DevicesIO
{
    internal class DeviceManager : IDeviceManager
    {
        private readonly ISimpleLogger logHelper;
        private readonly Common.CloudAPIs.CloudAPI cloudAPI;
        private readonly IUserManager userManager;
        private readonly ConfigHelper configHelper;
        private readonly IMqttManager mqttManager;

        /// <summary>
        /// Every dependency is required, so a null argument fails here with ArgumentNullException
        /// instead of surfacing later as a NullReferenceException inside a call.
        /// </summary>
        public DeviceManager(ISimpleLogger logHelper, CloudAPI cloudAPI, IUserManager userManager, ConfigHelper configHelper, IMqttManager mqttManager)
        {
            this.logHelper = logHelper ?? throw new ArgumentNullException(nameof(logHelper));
            this.cloudAPI = cloudAPI ?? throw new ArgumentNullException(nameof(cloudAPI));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
            this.mqttManager = mqttManager ?? throw new ArgumentNullException(nameof(mqttManager));
        }

        public Task<GetDevsResult> LoadDevByPage(int pageIndex, int pageSize, string keyword)
        {
            // pageIndex counts from 1, and the offset is pageSize*(pageIndex-1), clamped at zero.
            // For example, page 3 with size 20 asks for 20 items from offset 40. A pageIndex of 0
            // or below also gives offset 0, so it behaves like page 1.
            return cloudAPI.GetDevsAsync(userManager.CurrentUser.Uid, userManager.CurrentUser.UToken, pageSize * Math.Max(0, pageIndex - 1), pageSize, keyword);
        }

        public async Task<List<string>> LoadDevSn()
        {
            // The two lists are fetched one after the other, not in parallel. The result is the
            // list returned by the first call, extended in place with the virtual device serials,
            // so physical serials come first. Duplicates are not removed.
            var devs = await cloudAPI.GetDeviceSnListAsync(userManager.CurrentUser.Uid, userManager.CurrentUser.UToken);
            var v = await cloudAPI.GetVirtualDeviceListAsync(userManager.CurrentUser.Uid, userManager.CurrentUser.UToken);
            var sns = v.Select(i => i.Sn).ToArray();
            devs.AddRange(sns);
            return devs;
        }

        public async Task<List<string>> GetDeviceNosForOnline(List<string> devids)
        {
            return await cloudAPI.GetDeviceNosForOnline(userManager.CurrentUser.Uid, userManager.CurrentUser.UToken, devids);
        }

        public async Task<GetDeviceResult> LoadDevSP(string deviceId)
        {
            return await cloudAPI.GetDevice(userManager.CurrentUser.Uid, userManager.CurrentUser.UToken, deviceId);
        }

        public Task<bool> AddDevice(long uid, string token, long projectId, long? templateId, string mac, string sn, string name)
        {
            return cloudAPI.AddDevice(uid, token, projectId, templateId, mac, sn, name);
        }

        public async Task<GetTransGroupListResult> LoadAllTransGroup()
        {
            // The first request takes up to 100 groups from offset 0. If Total is larger than the
            // number returned, a second request uses Total as the page size. For example, Total
            // 250 with 100 returned triggers one more call for 250. At most two requests are made.
            var re = await cloudAPI.GetTransGroupList(userManager.CurrentUser.Uid, userManager.CurrentUser.UToken, 0, 100, "");
            if (re.Total > re.List.Length)
            {
                return await cloudAPI.GetTransGroupList(userManager.CurrentUser.Uid, userManager.CurrentUser.UToken, 0, re.Total, "");
            }

            return re;
        }

        /// <summary>
        /// Only the MQTT side is cleared; no cloud or user state is touched here.
        /// </summary>
        public void Clear()
        {
            mqttManager.Clear();
        }

        /// <summary>
        /// 此错误码{"errcode":0,"errcode_str":"success"}调用此接口时响应，此情况下已表示请求成功，不要再次调用此接口，
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="token"></param>
        /// <param name="deviceNo"></param>
        /// <param name="pollingStatus"></param>
        /// <returns></returns>
        /// <exception cref="FenrinixApiException"></exception>
        public Task<bool> GetEditDevicePollingStatus(long uid, string token, string deviceNo, int pollingStatus)
        {
            return cloudAPI.GetEditDevicePollingStatusAsync(uid, token, deviceNo, pollingStatus);
        }

        public Task<GetDevicePollingStatusResult> GetDevicePollingStatus(long uid, string token, string deviceNo)
        {
            return cloudAPI.GetDevicePollingStatusAsync(uid, token, deviceNo);
        }

        /// <summary>
        /// 注册设备
        /// </summary>
        /// <param name="deviceIds"></param>
        /// <returns></returns>
        public Task RegisterDevices(string[] deviceIds)
        {
            return mqttManager.RegisterDevices(deviceIds);
        }

        public Task<bool> IsDeviceRegistered(string DeviceId)
        {
            return mqttManager.IsDeviceRegistered(DeviceId);
        }

        public async Task<string> SendCloudA_ATCmd(string devId, string cmd, TimeSpan timeout, Encoding encoding = null)
        {
            // Sends the single command and then picks its result out of the replies with
            // MatchResultString. The fallback text names the command with leading and trailing CR
            // and LF removed. ConfigureAwait(false) keeps the continuation off any captured
            // context, such as a UI thread.
            var r = await mqttManager.PublishA_ATCommand(devId, timeout, encoding, cmd).ConfigureAwait(false);
            return r.MatchResultString(cmd, $"Can not find result of {cmd.Trim('\r', '\n')}");
        }

        public Task<MqttA_ATResult[]> SendCloudA_ATCmds(string devId, TimeSpan timeout, Encoding encoding = null, params string[] cmds)
        {
            // cmds follows the optional encoding parameter, so a caller who passes commands must
            // also give encoding (or null) in position before them.
            return mqttManager.PublishA_ATCommand(devId, timeout, encoding, cmds);
        }

        public Task<int> Publish(byte[] message, string devId, int devIdIndex, MqttFunc mqttFunc, MqttDirection mqttDirection, string appTag = null)
        {
            return mqttManager.Publish(message, devId, devIdIndex, mqttFunc, mqttDirection, appTag);
        }
    }
}
