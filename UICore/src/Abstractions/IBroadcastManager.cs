/*
 * Declares a broadcast device search that takes a cancellation token, an async callback receiving
 * DiscoveredDevice values, a device type, a search string and a local port.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using UICore.AutoSP.Devices;

namespace UICore.Abstractions
{
    public interface IBroadcastManager
    {
        /// <summary>
        /// 广播搜索设备
        /// </summary>
        /// <returns></returns>
        Task StartSearch(CancellationToken token, Func<DiscoveredDevice, Task> func, int deviceType, string searchPro, int LocalPort);
    }
}
