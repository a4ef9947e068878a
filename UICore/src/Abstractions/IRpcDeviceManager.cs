/*
 * Declares the client's calls on cloud devices and transparent groups. These cover paged device
 * and group lists filtered by keyword, reading and changing a device's polling status, and adding
 * a device to a project with an optional template. The rest are yes/no checks on a device's
 * template, serial protocol and registration.
 */
using System.Threading.Tasks;
using Common.Models.APIResult;

namespace UICore.Abstractions
{
    /// <summary>
    /// The cloud devices and transparent groups of the signed-in user, through the service.
    /// </summary>
    public interface IRpcDeviceManager
    {
        Task<GetDevsResult> LoadDevByPage(int pageIndex, int pageSize, string keyword);

        Task<int> LoadDevSP(string deviceId);

        Task<GetDevicePollingStatusResult> GetDevicePollingStatus(string deviceNo);

        Task AddDevice(long projectId, long? templateId, string mac, string sn, string name);

        Task<bool> GetEditDevicePollingStatus(string deviceNo, int pollingStatus);

        Task<GetTransGroupListResult> LoadGroupByPage(int pageIndex, int pageSize, string keyword);

        Task<bool> CheckDeviceTemplateSerialProtocol(string deviceId);

        Task<bool> CheckDeviceHasTemplate(string deviceId);

        Task<bool> CheckIsTransProtocol(string deviceId);

        Task<bool> CheckDeviceRegister(string deviceId);
    }
}
