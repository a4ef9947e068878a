/*
 * Coordinates one discovery search across the machine's IPv4 addresses. It reads an optional
 * broadcast target from the "search" JSON config, builds a BroadcastClass for each matching
 * address, each of which starts probing and listening as it is constructed, then waits for all of
 * them to stop. Replies from every address reach the caller's callback. Because each
 * BroadcastClass stops only on cancellation, the task from StartSearch completes only after the
 * caller cancels the token.
 */
using Common.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UICore.Abstractions;
using UICore.AutoSP.Devices;
using UICore.AutoSP.Helper;

namespace UICore.AutoSP
{
    internal class BroadcastManager : IBroadcastManager
    {
        /// <summary>
        /// Static, so the list is shared by all manager instances; it is cleared at the end of
        /// every search.
        /// </summary>
        private static IList<BroadcastClass> broadcastClasses = new List<BroadcastClass>();

        private readonly ISimpleLogger logHelper;

        private readonly Common.Configurations.ConfigHelper configHelper;

        /// <summary>
        /// Local port GetBroadcastLocalPort falls back to when the config gives none.
        /// </summary>
        private const int DEFAULT_BROADCAST_LOCAL_PORT = 8001;

        public BroadcastManager(ISimpleLogger logHelper, Common.Configurations.ConfigHelper configHelper)
        {
            this.logHelper = logHelper ?? throw new ArgumentNullException(nameof(logHelper));
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
        }

        /// <summary>
        /// LocalPort is the port every per-address socket binds to; searchPro is always passed
        /// here, so SendBroadcast's default value does not apply on this path.
        /// </summary>
        public Task StartSearch(CancellationToken token, Func<DiscoveredDevice, Task> func,
            int deviceType, string searchPro, int LocalPort)
        {
            return SendBroadcast(token, func, deviceType, LocalPort, searchPro);
        }

        private async Task SendBroadcast(CancellationToken token, Func<DiscoveredDevice, Task> func, int deviceType, int LocalPort,
                string searchPro = "www.fenrinix.cn:48899")
        {
            logHelper.Debug("begin broadcast", "DefaultDebug");

            // Each IPv4 address that is in the Preferred state gets its own BroadcastClass, so one
            // adapter with two addresses is searched twice, once from each address. A directed
            // "BroadcastIP" setting is searched only from the addresses on its segment.
            IPAddress target = GetBroadcastIP();
            // With the limited broadcast target every address passes; otherwise judgeNetSegment
            // compares the address and the target, given the address's own mask for both sides.
            foreach (var (f1, f2) in BroadcastAllNetwork().Where(a => target.Equals(IPAddress.Broadcast)
                || AdaptersHelper.judgeNetSegment(a.address.Address.ToString(), a.address.IPv4Mask.ToString(), target.ToString(), a.address.IPv4Mask.ToString())))
            {
                // Constructing the instance binds its socket and starts its tasks; the caller's
                // callback is wrapped by CreateDiscoveredFunc.
                var b = new BroadcastClass(f1.Name, f2.Address, LocalPort, f2.IPv4Mask, searchPro,
                    deviceType, token, CreateDiscoveredFunc(func), logHelper, target);
                broadcastClasses.Add(b);
            }
            // Blocks the calling thread for one second after all instances have started, before
            // waiting on them.
            Thread.Sleep(1000);
            // Each Stop completes only once the token is cancelled, so this await lasts until the
            // search is cancelled.
            await Task.WhenAll(broadcastClasses.Select(i => i.Stop()));
            broadcastClasses.Clear();
            logHelper.Debug("end broadcast", "DefaultDebug");
        }

        private int GetBroadcastLocalPort()
        {
            // .Result blocks on the async config read; a missing section gives null and the
            // default port.
            Configurations.SearchConfig config = configHelper.GetJsonFileConfigAsync<Configurations.SearchConfig>
                ("search").Result;
            return config?.LocalPort ?? DEFAULT_BROADCAST_LOCAL_PORT;
        }

        private IPAddress GetBroadcastIP()
        {
            string ip = configHelper.GetJsonFileConfigAsync<Configurations.SearchConfig>("search").Result?.BroadcastIP;
            return IPAddress.TryParse(ip, out IPAddress address) ? address : IPAddress.Broadcast;
        }

        /// <summary>
        /// Returns a new delegate that forwards each device unchanged to func.
        /// </summary>
        private Func<DiscoveredDevice, Task> CreateDiscoveredFunc(Func<DiscoveredDevice, Task> func)
        {
            return delegate (DiscoveredDevice d)
            {
                return func(d);
            };
        }

        /// <summary>
        /// Adapters are not filtered by status or type; every IPv4 unicast address that passes the
        /// DAD check is yielded with its adapter.
        /// </summary>
        private static IEnumerable<(NetworkInterface adapter, UnicastIPAddressInformation address)> BroadcastAllNetwork()
        {
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            foreach (var adapter in nics)
            {
                var properties = adapter.GetIPProperties();
                foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
                    // Only Windows reports the DAD state; elsewhere reading it throws.
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork
                        && (!OperatingSystem.IsWindows() || address.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred))
                    {
                        yield return (adapter, address);
                    }
            }
        }
    }
}
