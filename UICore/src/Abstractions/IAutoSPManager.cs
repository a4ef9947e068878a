using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using UICore.AutoSP.Devices;
using UICore.ViewModels;

namespace UICore.Abstractions
{
    /// <summary>
    /// Scans for devices, manages temporary local addresses for them, and creates virtual serial
    /// ports.
    /// </summary>
    public interface IAutoSPManager
    {

        /// <summary>
        /// 扫描出的设备集合
        /// </summary>
        AutoDataSortableBindingList TotalList { get; set; }

        /// <summary>
        /// The raw scan results, kept apart from the bindable TotalList.
        /// </summary>
        List<DiscoveredDevice> SearchedDevices { get; set; }

        /// <summary>
        /// 把检测到的device加入到本机
        /// </summary>
        /// <param name="devs"></param>
        /// <returns></returns>

        Task<bool> AddIpAddress(DiscoveredDevice devs);

        void DeleteIpAddressToInterface(string deip = "");

        /// <summary>
        /// 获取端口数据
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        Task<(AutoSpPortViewModel[] portViewModels, long totalCount)> GetVsPortsByPage(int pageIndex, int pageSize);


        /// <summary>
        /// 扫描设备
        /// </summary>
        /// <returns></returns>
        Task ScanDevice();

        /// <summary>
        /// 设备参数查询或者配置
        /// </summary>
        /// <param name="devs"></param>
        /// <returns></returns>
        Task<bool> DevParamsQuerySet(DiscoveredDevice devs);

        /// <summary>
        /// 创建串口
        /// </summary>
        /// <param name="lisDatas"></param>
        /// <returns></returns>
        Task CreatSerialPort(List<AutoSpPortViewModel> lisDatas);
    }
}
