/*
 * Declares the device operations for the signed-in cloud user: paged and keyed device lookups,
 * adding a device, reading and writing polling status, and MQTT registration, AT commands and raw
 * publishes.
 */
using Common.Models.APIResult;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace Common.Abstractions
{
    /// <summary>
    /// The current user's cloud devices: lists, settings and AT commands over MQTT.
    /// </summary>
    public interface IDeviceManager
    {
        Task<GetDevsResult> LoadDevByPage(int pageIndex, int pageSize, string keyword);
        Task<List<string>> LoadDevSn();
        Task<List<string>> GetDeviceNosForOnline(List<string> devids);
        Task<GetDeviceResult> LoadDevSP(string deviceId);
        Task<bool> AddDevice(long uid, string token, long projectId, long? templateId, string mac, string sn, string name);
        Task<GetTransGroupListResult> LoadAllTransGroup();
        void Clear();
        Task<bool> GetEditDevicePollingStatus(long uid, string token, string deviceNo, int pollingStatus);
        Task<GetDevicePollingStatusResult> GetDevicePollingStatus(long uid, string token, string deviceNo);
        Task RegisterDevices(string[] deviceIds);
        Task<bool> IsDeviceRegistered(string DeviceId);
        Task<string> SendCloudA_ATCmd(string devId, string cmd, TimeSpan timeout, Encoding encoding = null);
        Task<MqttA_ATResult[]> SendCloudA_ATCmds(string devId, TimeSpan timeout, Encoding encoding = null, params string[] cmds);
        /// <summary>
        /// This has the same parameters and return type as IMqttManager.Publish. In MqttManager, a
        /// null appTag means its own AppTag, and the returned int is the payload's length in bytes.
        /// </summary>
        Task<int> Publish(byte[] message, string devId, int devIdIndex, MqttFunc mqttFunc, MqttDirection mqttDirection, string appTag = null);
    }
}
