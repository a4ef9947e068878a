using Common.Abstractions;
using Common.Configurations;
using Common.Rpc.Grpc.Device;
using Common.Utils;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UICore.AutoSP.Devices;
using UICore.AutoSP.Helper;
using UICore.Configurations;
using UICore.Rpc;
using UICore.ViewModels;
using UICore.Abstractions;
using Common.Models.ATCommands;
using UICore.NetProtocol;

namespace UICore.AutoSP
{
    class AutoSPManager : IAutoSPManager
    {
        private readonly ISimpleLogger logHelper;

        private readonly IBroadcastManager broadcastManager;

        private readonly IUdpSocketDeviceManager udpSocketDeviceManager;

        private readonly ConfigHelper configHelper;

        private readonly RpcClientManager rpcClientManager;

        public AutoDataSortableBindingList TotalList { get; set; }

        public List<DiscoveredDevice> SearchedDevices { get; set; }

        public AutoSPManager(
            RpcClientManager rpcClientManager,
            ISimpleLogger simpleLogger,
            IBroadcastManager broadcastManager,
            IUdpSocketDeviceManager udpSocketDeviceManager,
            ConfigHelper configHelper)
        {
            this.rpcClientManager = rpcClientManager ?? throw new System.ArgumentNullException(nameof(rpcClientManager));
            logHelper = simpleLogger ?? throw new System.ArgumentNullException(nameof(simpleLogger));
            this.broadcastManager = broadcastManager ?? throw new System.ArgumentNullException(nameof(broadcastManager));
            this.udpSocketDeviceManager = udpSocketDeviceManager ?? throw new System.ArgumentNullException(nameof(udpSocketDeviceManager));
            this.configHelper = configHelper ?? throw new System.ArgumentNullException(nameof(configHelper));
            SearchedDevices = new List<DiscoveredDevice>();
        }
        /// <summary>
        /// This holds the interface context from the latest AddVirNetIp call. AddIpAddress reads it
        /// for success, and per-address contexts are kept in temporaryIPs.
        /// </summary>
        ulong FiNteContext = 0;
        private const string DEFAULT_M0_SEARCH = "WWW.DEVICE-VENDOR.EXAMPLE:48899";
        private const string DEFAULT_M4_SEARCH = "WWW.DEVICE-VENDOR.EXAMPLE:48899";
        private const string DEFAULT_WIFI_SEARCH = "www.device-vendor.example:48899";
        private const string DEFAULT_M0_NET_SEARCH = "FF 01 01 02:1500";
        /// <summary>
        /// The adapter list is refreshed on each AddIpAddress call. AddVirNetIp reads the same
        /// list, so it must run after that refresh.
        /// </summary>
        List<AdapterInfo> adapterInfos = new List<AdapterInfo>();
        /// <summary>
        /// Every temporary address added by this manager is listed here with its device IP and
        /// interface context, so it can be removed singly or all at once.
        /// </summary>
        List<TemporaryIP> temporaryIPs = new List<TemporaryIP>();
        object LocalDevicesLocker = new object();
        /// <summary>
        /// The local IP is picked in three steps. First an adapter address on the device's segment
        /// is searched for. If one exists, the first non-temporary address on that adapter becomes
        /// LocalIP. If none exists, a temporary address is added through AddVirNetIp.
        /// </summary>
        public async Task<bool> AddIpAddress(DiscoveredDevice devs)
        {
            try
            {
                //1、遍历本机ip列表
                //2、如果本机ip匹配设备ip段，取本机ip,添加ip
                //3、如果本机ip段都不匹配，添加虚拟ip
                adapterInfos.Clear();
                adapterInfos = AdaptersHelper.GetAdaptersInfo();
                string hostName = Dns.GetHostName();

                bool networkFlag = false;
                //1、遍历本机ip列表
                if (adapterInfos.Count > 0)
                {
                    for (int i = 0; i < adapterInfos.Count; i++)
                    {
                        // networkFlag is reset per adapter, so only an adapter with a matching
                        // address stops the search.
                        networkFlag = false;
                        foreach (IPAddress ip in adapterInfos[i].ipaddress)
                        {
                            //2、如果本机ip匹配设备ip段，取本机ip,添加ip
                            if (AdaptersHelper.judgeNetSegment(ip.ToString(), devs.SubMask.ToString(), devs.IP.ToString(), "255.255.255.0"))
                            {
                                // LocalTempIp records the address that actually reaches the
                                // device. CreatSerialPort later removes it by this value.
                                devs.LocalTempIp = ip;//设置网卡ip
                                networkFlag = true;
                                break;
                            }
                        }
                        if (networkFlag)
                        {
                            //获取可用ip，防止ip冲突
                            foreach (IPAddress ip in adapterInfos[i].ipaddress)
                            {
                                // Temporary addresses are skipped so that LocalIP, which the
                                // device is told to connect to, is a lasting address of the same
                                // adapter.
                                if (!temporaryIPs.Exists((tx) =>
                                {
                                    return tx.tempIp == ip.ToString();
                                }))
                                {
                                    devs.LocalIP = ip;
                                    break;
                                }
                            }
                            return await Task.FromResult(true);
                        }
                    }
                }

                // Reaching here means no adapter shares the device's segment. A temporary /24
                // address is added, and a context of 0 means nothing was added.
                FiNteContext = AddVirNetIp(devs.IP.ToString(), "255.255.255.0", devs);
                //3、如果本机ip段都不匹配，添加虚拟ip
                if (FiNteContext == 0)
                {
                    return await Task.FromResult(false);
                }
                else
                {
                    return await Task.FromResult(true);
                }
            }
            catch (Exception ex)
            {
                logHelper.Error("Add IPAddress Failed!", ex);
                return await Task.FromResult(false);
            }
        }

        public void DeleteIpAddressToInterface(string deip = "")
        {
            try
            {
                // An empty argument removes every temporary address this manager added. Otherwise
                // only the one whose temporary IP equals deip is removed.
                if (deip == "")
                {
                    foreach (TemporaryIP temp in temporaryIPs)
                    {
                        AdaptersHelper.DeleteIpAddressToInterface(temp.NTEContext);
                    }
                    temporaryIPs.Clear();
                }
                else
                {
                    // Find returns null for an unknown address. The resulting exception is caught
                    // and logged, and the list is left unchanged.
                    TemporaryIP dev = temporaryIPs.Find((tx) =>
                    {
                        return tx.tempIp == deip;
                    });
                    AdaptersHelper.DeleteIpAddressToInterface(dev.NTEContext);
                    temporaryIPs.Remove(dev);
                }
            }
            catch (Exception ex)
            {
                logHelper.Error("DeleteIP failed!", ex);
            }
        }
        public Task<(AutoSpPortViewModel[] portViewModels, long totalCount)> GetVsPortsByPage(int pageIndex, int pageSize)
        {
            return Task.Run(() =>
            {
                // The total is taken before paging so that the caller can work out the page count.
                long totalCount = TotalList.Count();
                // pageIndex is 1-based. For example, page 2 with pageSize 20 skips 20 items and
                // takes the next 20.
                return (TotalList.AsEnumerable().Skip((pageIndex - 1) * pageSize).Take(pageSize).ToArray(), totalCount);
            });
        }
        public async Task ScanDevice()
        {
            try
            {
                // Both lists are cleared first, so devices and rows from the previous scan are not
                // kept.
                SearchedDevices.Clear();
                TotalList.Clear();
                // Each search phase has its own 1 s token. The two searches at 187 and 188 share
                // one token, so the second gets only the time left by the first.
                CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(1000));
                var ct = cts.Token;
                // This registration does nothing when the token fires.
                ct.Register(() =>
                {
                    return;
                });
                // One local port, the first free from 5000, is reused by every search phase.
                int LocalPort = IPAndPortHelper.GetFirstAvailablePort(5000);
                await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 1, GetM0Netsearch(), LocalPort);
                cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(1000));
                // When the two search strings match, one search with kind 0 stands in for separate
                // kind 1 and kind 2 searches.
                if (GetM0search() == GetM4search())
                {
                    await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 0, GetM0search(), LocalPort);
                }
                else
                {
                    await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 1, GetM0search(), LocalPort);
                    await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 2, GetM4search(), LocalPort);
                }
                cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(1000));
                await broadcastManager.StartSearch(cts.Token, AddSearchedDevice, 3, GetWIFIsearch(), LocalPort);
            }
            catch(Exception ex)
            {
                logHelper.Error("ScanDevice:", ex);
            }
        }
        

        public async Task CreatSerialPort(List<AutoSpPortViewModel> lisDatas)
        {
            List<string> creatCOMs = GetComs();
            byte[] ReadPortsBuf = new byte[63];
            byte[] ReadBasicBuf = new byte[67];
            int flag = 0;
            // Rows are grouped by MAC so that each physical device is addressed, switched and
            // reset once, however many of its sockets were selected.
            var groupedByMac = lisDatas.GroupBy(x => x.DevMac);
            // 遍历每个组
            foreach (var devSocketInfo in groupedByMac)
            {
                // A group whose MAC is not among the searched devices is skipped entirely and gets
                // no COM name.
                DiscoveredDevice item = SearchedDevices.Find((tx) =>
                {
                    return tx.MAC == devSocketInfo.Key;
                });
                if (item != null)
                {
                    // One connector is kept per device. In network-protocol mode (NetFlag 0) it is
                    // replaced with a broadcast connector, because those commands are addressed by
                    // MAC.
                    udpSocketDeviceManager.AddNewConnector(item, null);//分组创建设备连接

                    bool DHCPMode = item.IsDHCP;
                    if (item.NetFlag == 0)
                    {
                        udpSocketDeviceManager.DeleteConnector(item);
                        IPAddress SrcIPAddress = GetBroadcastIP();
                        udpSocketDeviceManager.AddNewConnector(item, SrcIPAddress);//创建广播连接
                        // Port 1500 with a 10 s timeout and the admin credentials carries the
                        // network-protocol commands. Query type QueryPortsParams reads both
                        // parameter blocks in one reply.
                        NetCmdResult cmdResult = await udpSocketDeviceManager
                                 .SendSocketNetCmds(item.Id,
                                 1500,
                                 TimeSpan.FromMilliseconds(10000),
                                     1, item.MAC, NetCmdSetBasicType.QueryPortsParams, "admin", "admin",
                                     0);
                        // A device that does not answer, or answers ERR, is skipped without
                        // touching its rows, so their CreateResult keeps its previous value.
                        if (cmdResult == null)
                        {
                            continue;
                        }
                        else
                        {
                            if (cmdResult.Type == NetCommandResultType.ERR)
                            {
                                continue;
                            }
                            // The reply is hex text; once decoded, its first 67 bytes are the
                            // basic parameter block and the next 63 bytes are the port parameter
                            // block. Both buffers are edited later and written back to the device,
                            // so they must come from this query and not from the zero-filled
                            // defaults. The reply must decode to at least 130 bytes, or Slice
                            // throws.
                            ReadPortsBuf = cmdResult.Raw.HexStrTobyte().AsSpan().Slice(67, 63).ToArray();
                            ReadBasicBuf = cmdResult.Raw.HexStrTobyte().AsSpan().Slice(0, 67).ToArray();
                        }
                    }

                    //设置透传模式（网络模式没有透传模式，AT模式需要设置）
                    if (item.DeviceFlag == 3)
                    {
                        // This device kind enters command mode by two raw datagrams, the keyword
                        // followed by "+ok", sent without waiting for a reply. Other kinds get the
                        // keyword as an AT exchange.
                        udpSocketDeviceManager.SendSingle(Encoding.UTF8.GetBytes("www.device-vendor.example"), 0, Encoding.UTF8.GetBytes("www.device-vendor.example").Length, item.Id, 48899);
                        udpSocketDeviceManager.SendSingle(Encoding.UTF8.GetBytes("+ok"), 0, Encoding.UTF8.GetBytes("+ok").Length, item.Id, 48899);
                    }
                    else
                    {
                        await udpSocketDeviceManager
                .SendSocketATCmds(item.Id,
                48899,
                TimeSpan.FromMilliseconds(3 * 1000),
                1, "WWW.DEVICE-VENDOR.EXAMPLE");
                    }
                    // The pause gives the device time to switch into command mode before the next
                    // command. It blocks the calling thread.
                    Thread.Sleep(1000);

                    // The device is moved only when it is not already on the same segment as
                    // LocalIP. A device that is already reachable keeps its address.
                    if (!AdaptersHelper.judgeNetSegment(item.LocalIP.ToString(), item.SubMask.ToString(), item.IP.ToString(), "255.255.255.0"))
                    {
                        string setDevIp = "";
                        // Candidates are drawn until one is not in the ARP table, so the device is
                        // not given an address already seen on the wire. The loop has no retry
                        // limit.
                        do
                        {
                            // The candidate is derived from the PC's own address, so the device
                            // lands on the PC's subnet.
                            setDevIp = AdaptersHelper.TemporaryIP(item.LocalIP.ToString());
                        } while (AdaptersHelper.GetARPResult().Contains(setDevIp));
                        string[] ipArray = setDevIp.Split('.');
                        string ComIP = $"{ipArray[0]}.{ipArray[1]}.{ipArray[2]}.1";
                        if (item.NetFlag == 0)
                        {
                            IPAddress.Parse(setDevIp.ToString()).GetAddressBytes().AsEnumerable().Reverse().ToArray().CopyTo(ReadBasicBuf, 9);
                            // The gateway is written the same way, reversed, into bytes 13..16,
                            // directly after the device address.
                            IPAddress.Parse(ComIP).GetAddressBytes().AsEnumerable().Reverse().ToArray().CopyTo(ReadBasicBuf, 13);
                            NetCmdResult cmdResult = await udpSocketDeviceManager
                                .SendSocketNetCmds(item.Id,
                                1500,
                                TimeSpan.FromMilliseconds(10000),
                                    1, item.MAC, NetCmdSetBasicType.SetBasicParams, "admin", "admin",
                                    1, ReadBasicBuf);
                            if (cmdResult == null)
                            {
                                continue;
                            }
                            else
                            {
                                if (cmdResult.Type == NetCommandResultType.ERR)
                                {
                                    continue;
                                }
                                // item.IP is updated only after the device accepts the new basic
                                // block, so a failed write leaves the old address in use.
                                item.IP = System.Net.IPAddress.Parse(setDevIp.ToString());
                            }
                            // This read-back query is sent and its result is not checked.
                            await udpSocketDeviceManager.SendSocketNetCmds(item.Id, 1500, TimeSpan.FromMilliseconds(10000), 1, item.MAC, NetCmdSetBasicType.Query, "admin", "admin",
                            0);
                            udpSocketDeviceManager
                            .DeleteConnector(item);
                            // Once the device has been moved, the temporary address that reached
                            // its old subnet is removed. The broadcast connector is then rebuilt.
                            DeleteIpAddressToInterface(item.LocalTempIp.ToString());
                            item.LocalTempIp = null;
                            udpSocketDeviceManager
                            .AddNewConnector(item, GetBroadcastIP());
                        }
                        else
                        {
                            ATCommandResult cmdResult = await udpSocketDeviceManager
                                .SendSocketATCmds(item.Id,
                                48899,
                                TimeSpan.FromMilliseconds(3 * 1000),
                                    1, $"AT+WANN={(DHCPMode ? "DHCP" : "STATIC")},{setDevIp.ToString()},{item.SubMask},{ComIP}\r\n");
                            if (cmdResult == null)
                            {
                                continue;
                            }
                            else
                            {
                                if (cmdResult.Type == ATCommandResultType.ERR)
                                {
                                    continue;
                                }
                            }
                            // AT-mode devices get their new address recorded before the reset, so
                            // the reconnect after the wait uses it.
                            item.IP = System.Net.IPAddress.Parse(setDevIp);
                            await udpSocketDeviceManager
                                .SendSocketATCmds(item.Id,
                                48899,
                                TimeSpan.FromMilliseconds(3 * 1000),
                                    1, "AT+Z\r\n");
                            // AT+Z resets the device. The 20 s blocking wait lets it come back on
                            // the new address before the connector is rebuilt.
                            Thread.Sleep(20000);
                            udpSocketDeviceManager
                                .DeleteConnector(item);
                            DeleteIpAddressToInterface(item.LocalTempIp.ToString());
                            item.LocalTempIp = null;
                            udpSocketDeviceManager
                                .AddNewConnector(item, null);
                            //设置透传模式（网络模式没有透传模式，AT模式需要设置）
                            if (item.DeviceFlag == 3)
                            {
                                udpSocketDeviceManager.SendSingle(Encoding.UTF8.GetBytes("www.device-vendor.example"), 0, Encoding.UTF8.GetBytes("www.device-vendor.example").Length, item.Id, 48899);
                                udpSocketDeviceManager.SendSingle(Encoding.UTF8.GetBytes("+ok"), 0, Encoding.UTF8.GetBytes("+ok").Length, item.Id, 48899);
                            }
                            else
                            {
                                await udpSocketDeviceManager
                            .SendSocketATCmds(item.Id,
                            48899,
                            TimeSpan.FromMilliseconds(3 * 1000),
                            1, "WWW.DEVICE-VENDOR.EXAMPLE");
                            }
                            Thread.Sleep(1000);
                        }
                    }
                    // Devices with no socket info from DevParamsQuerySet get no ports and no final
                    // reset.
                    if (item.socketInfos.Count != 0)
                    {
                        // The ports the service already has for this MAC, each flagged with its socket name.
                        var existing = (await rpcClientManager.GetLanDeviceCommandClient().QueryVsPortsByMacAsync(new QueryVsPortsByMacRequest { Mac = item.MAC })).Data;
                        //在分组中遍历
                        foreach (AutoSpPortViewModel data in devSocketInfo)
                        {
                            // Rows whose socket (the text after the last '-' of DevName) already
                            // has a port are left as they are and do not use up a COM name.
                            if (!existing.Any(p => string.Equals(p.AutoCreatSPFlag, data.DevName.Split('-').Last(), StringComparison.OrdinalIgnoreCase)))
                            {
                                data.DevIp = item.IP.ToString();
                                // flag advances once per row that is not skipped, so each row gets
                                // a different free COM name. It must stay below the count returned
                                // by GetComs, at most 255 names. This index sits outside the try,
                                // so an overrun is not caught per row.
                                string devName = creatCOMs[flag];//数据中存在多个设备，创建多个串口，当存在多个串口时，创建多个测点              
                                // A failure below leaves its text here, and the row then gets no
                                // virtual port.
                                data.CreateResult = "";
                                try
                                {
                                    // Network-protocol mode always edits the first socket entry,
                                    // whatever DevName the row carries.
                                    if (item.NetFlag == 0)//网络模式，仅支持SOCKA1
                                    {
                                        socketInfo socketInfo = item.socketInfos[0];
                                        // These modes do not have the device connecting to this
                                        // PC: UDP, HTTP client, none, or TCP server under DHCP.
                                        // The device is therefore switched to TCP client toward
                                        // LocalIP.
                                        if ((DHCPMode && socketInfo.SocketProtol == "TCPS") || socketInfo.SocketProtol.Contains("UDP") || socketInfo.SocketProtol == "HTPC" || socketInfo.SocketProtol == "NONE")
                                        {
                                            // The PC's address is written in reversed byte order
                                            // into bytes 16..19 of the port block. This makes the
                                            // device connect out to this PC.
                                            item.LocalIP.GetAddressBytes().AsEnumerable().Reverse().ToArray().CopyTo(ReadPortsBuf, 16);
                                            // Byte 51 of the port block is set to 0x01 only on
                                            // this branch. The plain TCPC branch below leaves it
                                            // as the device reported it.
                                            ReadPortsBuf[51] = 0x01;
                                            NetCmdResult cmdResult = await udpSocketDeviceManager
                                            .SendSocketNetCmds(item.Id,
                                             1500,
                                             TimeSpan.FromMilliseconds(10000),
                                                 1, item.MAC, NetCmdSetBasicType.SetPortsParams, "admin", "admin",
                                                 2, ReadPortsBuf);
                                            if (cmdResult == null)
                                            {
                                                data.CreateResult = "CreatSP Failed";
                                                continue;
                                            }
                                            else
                                            {
                                                if (cmdResult.Type == NetCommandResultType.ERR)
                                                {
                                                    data.CreateResult = "CreatSP Failed";
                                                    continue;
                                                }
                                                else//TCPC模式，以上位机（IP）为服务器
                                                {
                                                    socketInfo.SocketProtol = "TCPC";
                                                    data.DevNetType = TerminalType.TcpClient;
                                                    socketInfo.SocketIP = item.LocalIP.ToString();
                                                }
                                            }
                                        }
                                        else if (socketInfo.SocketProtol == "TCPC")//创建TPCC，以用户设置IP作为服务器
                                        {
                                            // An existing TCP client is kept as a client but
                                            // re-pointed at this PC's address. The port block is
                                            // otherwise unchanged.
                                            item.LocalIP.GetAddressBytes().AsEnumerable().Reverse().ToArray().CopyTo(ReadPortsBuf, 16);
                                            NetCmdResult cmdResult = await udpSocketDeviceManager
                                            .SendSocketNetCmds(item.Id,
                                             1500,
                                             TimeSpan.FromMilliseconds(10000),
                                                 1, item.MAC, NetCmdSetBasicType.SetPortsParams, "admin", "admin",
                                                 2, ReadPortsBuf);
                                            if (cmdResult == null)
                                            {
                                                data.CreateResult = "CreatSP Failed";
                                                continue;
                                            }
                                            else
                                            {
                                                if (cmdResult.Type == NetCommandResultType.ERR)
                                                {
                                                    data.CreateResult = "CreatSP Failed";
                                                    continue;
                                                }
                                                else
                                                {
                                                    socketInfo.SocketIP = item.LocalIP.ToString();
                                                }
                                            }
                                        }
                                        // This sets the top bit of byte 52 in the cached basic
                                        // block. ReadBasicBuf still holds any address change from
                                        // above, so the restart goes out with those settings.
                                        ReadBasicBuf[52] |= 128;//系统重起
                                        await udpSocketDeviceManager
                                            .SendSocketNetCmds(item.Id,
                                            1500,
                                            TimeSpan.FromMilliseconds(10000),
                                                1, item.MAC, NetCmdSetBasicType.SetBasicParams, "admin", "admin",
                                                1, ReadBasicBuf);
                                        // This query after the write is sent and its result is not
                                        // checked.
                                        await udpSocketDeviceManager
                                            .SendSocketNetCmds(item.Id,
                                            1500,
                                            TimeSpan.FromMilliseconds(10000),
                                                1, item.MAC, NetCmdSetBasicType.Query, "admin", "admin",
                                                0);
                                    }
                                    else//Socket模式SOCKA1、SOCKA2、SOCKB1、SOCKB2
                                    {
                                        bool modyFlag = false;
                                        socketInfo socketInfo;
                                        // Every socket entry whose name occurs in DevName is
                                        // processed. modyFlag is set once and is not reset between
                                        // entries.
                                        foreach (var socketInfo2 in item.socketInfos)
                                        {
                                            socketInfo = socketInfo2;
                                            if (data.DevName.Contains(socketInfo.SocketName))
                                            {
                                                // The same rule as the network-protocol branch.
                                                if ((DHCPMode && socketInfo.SocketProtol == "TCPS") || socketInfo.SocketProtol.Contains("UDP") || socketInfo.SocketProtol == "HTPC" || socketInfo.SocketProtol == "NONE")
                                                {
                                                    modyFlag = true;//设备IP地址模式，会识别为不可用端口，需要修改可用端口
                                                    // A remote port of 0, or one already in use on this
                                                    // PC, is replaced by the first free port from 10000.
                                                    // The PC later binds a server there.
                                                    if (socketInfo.SocketRemotePort == 0 ||
                                                        !IPAndPortHelper.PortIsAvailable(socketInfo.SocketRemotePort))
                                                    {
                                                        socketInfo.SocketRemotePort = IPAndPortHelper.GetFirstAvailablePort(10000);
                                                    }
                                                }
                                                switch (socketInfo.SocketName)
                                                {
                                                    case "SOCKA1":
                                                        if (modyFlag)//创建TPCC，以用户设置IP作为服务器
                                                        {
                                                            if (item.DeviceFlag == 3)
                                                            {
                                                                ATCommandResult cmdResult = await udpSocketDeviceManager
                                                                .SendSocketATCmds(item.Id,
                                                                 48899,
                                                                 TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+NETP={"TCP"},{"CLIENT"},{socketInfo.SocketRemotePort.ToString()},{item.LocalIP}\r\n");
                                                                if (cmdResult == null)
                                                                {
                                                                    data.CreateResult = "CreatSP Failed";
                                                                    // continue skips to the next socket entry; the
                                                                    // failed result keeps the row from getting its
                                                                    // virtual port below.
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    if (cmdResult.Type == ATCommandResultType.ERR)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        //數據赋值
                                                                        socketInfo.SocketProtol = "TCPC";
                                                                        data.DevNetType = TerminalType.TcpClient;
                                                                        socketInfo.SocketIP = item.LocalIP.ToString();
                                                                        // This self-assignment has no effect on the value.
                                                                        socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                    }
                                                                }
                                                                await udpSocketDeviceManager
                                                                .SendSocketATCmds(item.Id,
                                                                 48899,
                                                                 TimeSpan.FromMilliseconds(3 * 1000),
                                                                 1, $"AT+AABR=ON\r\n");//设置Modbus参数，根据使用情况
                                                            }
                                                            else
                                                            {
                                                                ATCommandResult cmdResult = await udpSocketDeviceManager
                                                                .SendSocketATCmds(item.Id,
                                                                 48899,
                                                                 TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+SOCKA1={"TCPC"},{item.LocalIP.ToString()},{socketInfo.SocketRemotePort.ToString()}\r\n");//SOCKA1
                                                                if (cmdResult == null)
                                                                {
                                                                    data.CreateResult = "CreatSP Failed";
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    if (cmdResult.Type == ATCommandResultType.ERR)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                        continue;
                                                                    }
                                                                    else//數據赋值
                                                                    {
                                                                        socketInfo.SocketProtol = "TCPC";
                                                                        data.DevNetType = TerminalType.TcpClient;
                                                                        socketInfo.SocketIP = item.LocalIP.ToString();
                                                                        socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                    }
                                                                }
                                                                // Which AT+RFCEN variant is sent follows DeviceFlag.
                                                                // Devices with any other flag get none.
                                                                if (item.DeviceFlag == 2)
                                                                {
                                                                    await udpSocketDeviceManager
                                                                 .SendSocketATCmds(item.Id,
                                                                     48899,
                                                                     TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+RFCEN1=ON\r\n");//设置Modbus参数，根据使用情况 
                                                                }
                                                                else if(item.DeviceFlag == 1)
                                                                {
                                                                    await udpSocketDeviceManager
                                                                 .SendSocketATCmds(item.Id,
                                                                     48899,
                                                                     TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+RFCEN=ON\r\n");//设置Modbus参数，根据使用情况
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Sockets that need no mode change are only
                                                            // re-pointed when they are already TCP clients.
                                                            // Servers are left as they are.
                                                            if (socketInfo.SocketProtol == "TCPC")
                                                            {
                                                                // Unlike the mode-change path, port 0 is not
                                                                // replaced here unless PortIsAvailable reports it as
                                                                // taken.
                                                                if (!IPAndPortHelper.PortIsAvailable(socketInfo.SocketRemotePort))
                                                                {
                                                                    socketInfo.SocketRemotePort = IPAndPortHelper.GetFirstAvailablePort(10000);
                                                                }
                                                                if (item.DeviceFlag == 3)
                                                                {
                                                                    ATCommandResult cmdResult = await udpSocketDeviceManager
                                                               .SendSocketATCmds(item.Id,
                                                                48899,
                                                                TimeSpan.FromMilliseconds(3 * 1000),
                                                                    1, $"AT+NETP={"TCP"},{"CLIENT"},{socketInfo.SocketRemotePort.ToString()},{item.LocalIP}\r\n");
                                                                    if (cmdResult == null)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (cmdResult.Type == ATCommandResultType.ERR)
                                                                        {
                                                                            data.CreateResult = "CreatSP Failed";
                                                                            continue;
                                                                        }
                                                                        else
                                                                        {
                                                                            socketInfo.SocketIP = item.LocalIP.ToString();
                                                                            socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                        }
                                                                    }
                                                                    await udpSocketDeviceManager
                                                                    .SendSocketATCmds(item.Id,
                                                                     48899,
                                                                     TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+AABR=ON\r\n");//设置Modbus参数，根据使用情况
                                                                }
                                                                else
                                                                {
                                                                    ATCommandResult cmdResult = await udpSocketDeviceManager
                                                                 .SendSocketATCmds(item.Id,
                                                                 48899,
                                                                 TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+SOCKA1={"TCPC"},{item.LocalIP.ToString()},{socketInfo.SocketRemotePort.ToString()}\r\n");//SOCKA1
                                                                    if (cmdResult == null)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (cmdResult.Type == ATCommandResultType.ERR)
                                                                        {
                                                                            data.CreateResult = "CreatSP Failed";
                                                                            continue;
                                                                        }
                                                                        else
                                                                        {
                                                                            socketInfo.SocketIP = item.LocalIP.ToString();
                                                                            socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                        }
                                                                    }
                                                                    if (item.DeviceFlag == 2)
                                                                    {
                                                                        await udpSocketDeviceManager
                                                                 .SendSocketATCmds(item.Id,
                                                                     48899,
                                                                     TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+RFCEN1=ON\r\n");//设置Modbus参数，根据使用情况 
                                                                    }
                                                                    else if (item.DeviceFlag == 1)
                                                                    {
                                                                        await udpSocketDeviceManager
                                                                     .SendSocketATCmds(item.Id,
                                                                         48899,
                                                                         TimeSpan.FromMilliseconds(3 * 1000),
                                                                         1, $"AT+RFCEN=ON\r\n");//设置Modbus参数，根据使用情况
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        break;                                                 
                                                    case "SOCKA2":
                                                        if (modyFlag)//创建TPCC，以用户设置IP作为服务器
                                                        {
                                                            ATCommandResult cmdResult = await udpSocketDeviceManager
                                                            .SendSocketATCmds(item.Id,
                                                             48899,
                                                             TimeSpan.FromMilliseconds(3 * 1000),
                                                                 1, $"AT+SOCKA2={"TCPC"},{item.LocalIP.ToString()},{socketInfo.SocketRemotePort.ToString()}\r\n");
                                                            if (cmdResult == null)
                                                            {
                                                                data.CreateResult = "CreatSP Failed";
                                                                continue;
                                                            }
                                                            else
                                                            {
                                                                if (cmdResult.Type == ATCommandResultType.ERR)
                                                                {
                                                                    data.CreateResult = "CreatSP Failed";
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    //數據赋值
                                                                    socketInfo.SocketProtol = "TCPC";
                                                                    data.DevNetType = TerminalType.TcpClient;
                                                                    socketInfo.SocketIP = item.LocalIP.ToString();
                                                                    socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (socketInfo.SocketProtol == "TCPC")
                                                            {
                                                                if (!IPAndPortHelper.PortIsAvailable(socketInfo.SocketRemotePort))
                                                                {
                                                                    socketInfo.SocketRemotePort = IPAndPortHelper.GetFirstAvailablePort(10000);
                                                                }
                                                                ATCommandResult cmdResult = await udpSocketDeviceManager
                                                                 .SendSocketATCmds(item.Id,
                                                                 48899,
                                                                 TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+SOCKA2={"TCPC"},{item.LocalIP.ToString()},{socketInfo.SocketRemotePort.ToString()}\r\n");
                                                                if (cmdResult == null)
                                                                {
                                                                    data.CreateResult = "CreatSP Failed";
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    if (cmdResult.Type == ATCommandResultType.ERR)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        socketInfo.SocketIP = item.LocalIP.ToString();
                                                                        socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        // AT+RFCEN2 is sent after the SOCKA2 branch whether
                                                        // or not the socket command succeeded.
                                                        await udpSocketDeviceManager
                                                                 .SendSocketATCmds(item.Id,
                                                                     48899,
                                                                     TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+RFCEN2=ON\r\n");//设置Modbus参数，根据使用情况
                                                        break;                                              
                                                    case "SOCKB1":
                                                        if (modyFlag)//创建TPCC，以用户设置IP作为服务器
                                                        {
                                                            if (item.DeviceFlag == 3)
                                                            {
                                                                ATCommandResult cmdResult = await udpSocketDeviceManager
                                                           .SendSocketATCmds(item.Id,
                                                            48899,
                                                            TimeSpan.FromMilliseconds(3 * 1000),
                                                                1, $"AT+TCPB\r\n");
                                                                if (cmdResult == null)
                                                                {
                                                                    data.CreateResult = "CreatSP Failed";
                                                                    continue;
                                                                }
                                                                else
                                                                {
                                                                    if (cmdResult.Type == ATCommandResultType.ERR)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        // On this device kind the second socket is
                                                                        // configured only if AT+TCPB reports it as enabled.
                                                                        // Otherwise the row reports "TCPB OFF". QueryResults
                                                                        // must hold at least one item.
                                                                        if (cmdResult.QueryResults[0].ToUpper() == "ON")
                                                                        {
                                                                            cmdResult = await udpSocketDeviceManager
                                                                         .SendSocketATCmds(item.Id,
                                                                          48899,
                                                                          TimeSpan.FromMilliseconds(3 * 1000),
                                                                              1, $"AT+NETPB={"TCP"}\r\n");
                                                                            if (cmdResult == null)
                                                                            {
                                                                                data.CreateResult = "CreatSP Failed";
                                                                                continue;
                                                                            }
                                                                            else
                                                                            {
                                                                                if (cmdResult.Type == ATCommandResultType.ERR)
                                                                                {
                                                                                    data.CreateResult = "CreatSP Failed";
                                                                                    continue;
                                                                                }
                                                                                else//數據赋值
                                                                                {
                                                                                    socketInfo.SocketProtol = "TCPC";
                                                                                    data.DevNetType = TerminalType.TcpClient;
                                                                                }
                                                                            }
                                                                            // AT+TCPPTB sets the port and AT+TCPADDB sets the
                                                                            // address of the second socket, in that order after
                                                                            // the protocol.
                                                                            cmdResult = await udpSocketDeviceManager
                                                                         .SendSocketATCmds(item.Id,
                                                                          48899,
                                                                          TimeSpan.FromMilliseconds(3 * 1000),
                                                                              1, $"AT+TCPPTB={socketInfo.SocketRemotePort.ToString()}\r\n");
                                                                            if (cmdResult == null)
                                                                            {
                                                                                data.CreateResult = "CreatSP Failed";
                                                                                continue;
                                                                            }
                                                                            else
                                                                            {
                                                                                if (cmdResult.Type == ATCommandResultType.ERR)
                                                                                {
                                                                                    data.CreateResult = "CreatSP Failed";
                                                                                    continue;
                                                                                }
                                                                            }
                                                                            cmdResult = await udpSocketDeviceManager
                                                                         .SendSocketATCmds(item.Id,
                                                                          48899,
                                                                          TimeSpan.FromMilliseconds(3 * 1000),
                                                                              1, $"AT+TCPADDB={item.LocalIP.ToString()}\r\n");
                                                                            if (cmdResult == null)
                                                                            {
                                                                                data.CreateResult = "CreatSP Failed";
                                                                                continue;
                                                                            }
                                                                            else
                                                                            {
                                                                                if (cmdResult.Type == ATCommandResultType.ERR)
                                                                                {
                                                                                    data.CreateResult = "CreatSP Failed";
                                                                                    continue;
                                                                                }
                                                                                else//數據赋值
                                                                                {
                                                                                    socketInfo.SocketIP = item.LocalIP.ToString();
                                                                                }
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            data.CreateResult = "TCPB OFF";
                                                                            continue;
                                                                        }
                                                                    }
                                                                }
                                                                await udpSocketDeviceManager
                                                                           .SendSocketATCmds(item.Id,
                                                                48899,
                                                                TimeSpan.FromMilliseconds(3 * 1000),
                                                                1, $"AT+AABR=ON\r\n");
                                                            }
                                                            else
                                                            {
                                                                ATCommandResult cmdResult = await udpSocketDeviceManager
                                                                   .SendSocketATCmds(item.Id,
                                                                    48899,
                                                                    TimeSpan.FromMilliseconds(3 * 1000),
                                                                        1, $"AT+SOCKB1={"TCPC"},{item.LocalIP.ToString()},{socketInfo.SocketRemotePort.ToString()}\r\n");
                                                                // In the SOCKB1 and SOCKB2 branches a failure only
                                                                // marks the row and does not continue; the mark
                                                                // keeps the virtual port below from being created.
                                                                if (cmdResult == null)
                                                                {
                                                                    data.CreateResult = "CreatSP Failed";
                                                                }
                                                                else
                                                                {
                                                                    if (cmdResult.Type == ATCommandResultType.ERR)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                    }
                                                                    else
                                                                    {
                                                                        socketInfo.SocketProtol = "TCPC";
                                                                        data.DevNetType = TerminalType.TcpClient;
                                                                        socketInfo.SocketIP = item.LocalIP.ToString();
                                                                        socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                    }
                                                                }
                                                                await udpSocketDeviceManager
                                                                       .SendSocketATCmds(item.Id,
                                                                48899,
                                                                TimeSpan.FromMilliseconds(3 * 1000),
                                                                1, $"AT+RFCEN1=ON\r\n");//设置Modbus参数，根据使用情况 
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (socketInfo.SocketProtol == "TCPC")
                                                            {
                                                                if (!IPAndPortHelper.PortIsAvailable(socketInfo.SocketRemotePort))
                                                                {
                                                                    socketInfo.SocketRemotePort = IPAndPortHelper.GetFirstAvailablePort(10000);
                                                                }
                                                                if (item.DeviceFlag == 3)
                                                                {
                                                                    ATCommandResult cmdResult = await udpSocketDeviceManager
                                                               .SendSocketATCmds(item.Id,
                                                                48899,
                                                                TimeSpan.FromMilliseconds(3 * 1000),
                                                                    1, $"AT+TCPB\r\n");
                                                                    if (cmdResult == null)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                        continue;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (cmdResult.Type == ATCommandResultType.ERR)
                                                                        {
                                                                            data.CreateResult = "CreatSP Failed";
                                                                            continue;
                                                                        }
                                                                        else
                                                                        {
                                                                            if (cmdResult.QueryResults[0].ToUpper() == "ON")
                                                                            {
                                                                                cmdResult = await udpSocketDeviceManager
                                                                             .SendSocketATCmds(item.Id,
                                                                              48899,
                                                                              TimeSpan.FromMilliseconds(3 * 1000),
                                                                                  1, $"AT+TCPPTB={socketInfo.SocketRemotePort.ToString()}\r\n");
                                                                                if (cmdResult == null)
                                                                                {
                                                                                    data.CreateResult = "CreatSP Failed";
                                                                                    continue;
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (cmdResult.Type == ATCommandResultType.ERR)
                                                                                    {
                                                                                        data.CreateResult = "CreatSP Failed";
                                                                                        continue;
                                                                                    }

                                                                                }
                                                                                cmdResult = await udpSocketDeviceManager
                                                                             .SendSocketATCmds(item.Id,
                                                                              48899,
                                                                              TimeSpan.FromMilliseconds(3 * 1000),
                                                                                  1, $"AT+TCPADDB={item.LocalIP.ToString()}\r\n");
                                                                                if (cmdResult == null)
                                                                                {
                                                                                    data.CreateResult = "CreatSP Failed";
                                                                                    continue;
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (cmdResult.Type == ATCommandResultType.ERR)
                                                                                    {
                                                                                        data.CreateResult = "CreatSP Failed";
                                                                                        continue;
                                                                                    }
                                                                                    else//數據赋值
                                                                                    {
                                                                                        socketInfo.SocketIP = item.LocalIP.ToString();
                                                                                    }
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                data.CreateResult = "TCPB OFF";
                                                                                continue;
                                                                            }
                                                                        }
                                                                    }
                                                                    await udpSocketDeviceManager
                                                                               .SendSocketATCmds(item.Id,
                                                                    48899,
                                                                    TimeSpan.FromMilliseconds(3 * 1000),
                                                                    1, $"AT+AABR=ON\r\n");
                                                                }
                                                                else
                                                                {
                                                                    ATCommandResult cmdResult = await udpSocketDeviceManager
                                                                   .SendSocketATCmds(item.Id,
                                                                    48899,
                                                                    TimeSpan.FromMilliseconds(3 * 1000),
                                                                        1, $"AT+SOCKB1={"TCPC"},{item.LocalIP.ToString()},{socketInfo.SocketRemotePort.ToString()}\r\n");
                                                                    if (cmdResult == null)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                    }
                                                                    else
                                                                    {
                                                                        if (cmdResult.Type == ATCommandResultType.ERR)
                                                                        {
                                                                            data.CreateResult = "CreatSP Failed";
                                                                        }
                                                                        else
                                                                        {
                                                                            socketInfo.SocketIP = item.LocalIP.ToString();
                                                                            socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                        }
                                                                    }
                                                                    await udpSocketDeviceManager
                                                                           .SendSocketATCmds(item.Id,
                                                                    48899,
                                                                    TimeSpan.FromMilliseconds(3 * 1000),
                                                                    1, $"AT+RFCEN1=ON\r\n");//设置Modbus参数，根据使用情况
                                                                }
                                                            }
                                                        }
                                                        break;                                                   
                                                    case "SOCKB2":
                                                        if (modyFlag)//创建TPCC，以用户设置IP作为服务器
                                                        {
                                                            ATCommandResult cmdResult = await udpSocketDeviceManager
                                                            .SendSocketATCmds(item.Id,
                                                             48899,
                                                             TimeSpan.FromMilliseconds(3 * 1000),
                                                                 1, $"AT+SOCKB2={"TCPC"},{item.LocalIP.ToString()},{socketInfo.SocketRemotePort.ToString()}\r\n");
                                                            if (cmdResult == null)
                                                            {
                                                                data.CreateResult = "CreatSP Failed";
                                                            }
                                                            else
                                                            {
                                                                if (cmdResult.Type == ATCommandResultType.ERR)
                                                                {
                                                                    data.CreateResult = "CreatSP Failed";
                                                                }
                                                                else
                                                                {
                                                                    //數據赋值
                                                                    socketInfo.SocketProtol = "TCPC";
                                                                    data.DevNetType = TerminalType.TcpClient;
                                                                    socketInfo.SocketIP = item.LocalIP.ToString();
                                                                    socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (socketInfo.SocketProtol == "TCPC")
                                                            {
                                                                if (!IPAndPortHelper.PortIsAvailable(socketInfo.SocketRemotePort))
                                                                {
                                                                    socketInfo.SocketRemotePort = IPAndPortHelper.GetFirstAvailablePort(10000);
                                                                }
                                                                ATCommandResult cmdResult = await udpSocketDeviceManager
                                                                 .SendSocketATCmds(item.Id,
                                                                 48899,
                                                                 TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+SOCKB2={"TCPC"},{item.LocalIP.ToString()},{socketInfo.SocketRemotePort.ToString()}\r\n");//SOCKB2
                                                                if (cmdResult == null)
                                                                {
                                                                    data.CreateResult = "CreatSP Failed";
                                                                }
                                                                else
                                                                {
                                                                    if (cmdResult.Type == ATCommandResultType.ERR)
                                                                    {
                                                                        data.CreateResult = "CreatSP Failed";
                                                                    }
                                                                    else
                                                                    {
                                                                        socketInfo.SocketIP = item.LocalIP.ToString();
                                                                        socketInfo.SocketRemotePort = socketInfo.SocketRemotePort;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        await udpSocketDeviceManager
                                                                 .SendSocketATCmds(item.Id,
                                                                     48899,
                                                                     TimeSpan.FromMilliseconds(3 * 1000),
                                                                     1, $"AT+RFCEN2=ON\r\n");//设置Modbus参数，根据使用情况
                                                        break;
                                                    default:
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    logHelper.Error("ModySPParams failed!", ex);
                                    data.CreateResult = "CreatSP Failed";
                                }

                                if (!string.IsNullOrEmpty(data.CreateResult))
                                {
                                    continue;
                                }
                                //修改参数后添加虚拟SP
                                try
                                {
                                    var req = new VsPortChannelRequest
                                    {
                                        VsPortName = devName,
                                        Remark = $"{data.DevName.ToString()}-{devName}"
                                    };
                                    List<socketInfo> socRes = item.socketInfos;
                                    #region 数据解析 
                                    int localPort = 0;
                                    int remotePort = 0;
                                    socketInfo soIndex = new socketInfo();
                                    // The socket is chosen by substring of DevName in the order
                                    // SOCKA1, SOCKB1, SOCKA2; any other name falls through to
                                    // SOCKB2.
                                    if (data.DevName.Contains("SOCKA1"))
                                    {
                                        soIndex = socRes.Find((tx) =>
                                        {
                                            return tx.SocketName == "SOCKA1";
                                        });
                                    }
                                    else if (data.DevName.Contains("SOCKB1"))
                                    {
                                        soIndex = socRes.Find((tx) =>
                                        {
                                            return tx.SocketName == "SOCKB1";
                                        });
                                    }
                                    else if (data.DevName.Contains("SOCKA2"))
                                    {
                                        soIndex = socRes.Find((tx) =>
                                        {
                                            return tx.SocketName == "SOCKA2";
                                        });
                                    }
                                    else
                                    {
                                        soIndex = socRes.Find((tx) =>
                                        {
                                            return tx.SocketName == "SOCKB2";
                                        });
                                    }
                                    if (soIndex != null)
                                    {
                                        localPort = soIndex.SocketLocalPort;
                                        remotePort = soIndex.SocketRemotePort;
                                    }
                                    #endregion
                                    // The virtual port takes the opposite role to the device
                                    // socket. A device server (TcpServer) gets a PC client aimed
                                    // at the device IP and the device's local port. A device
                                    // client gets a PC server bound to the device's remote port.
                                    switch (data.DevNetType)
                                    {
                                        case TerminalType.TcpServer:
                                            var tcpClientReq = new TcpClient2VsPortChannelRequest
                                            {
                                                RemoteHost = item.IP.ToString(),
                                                RemotePort = localPort,
                                                KeepAlive = KeepAliveType.Disable
                                            };
                                            req.Mac = item.MAC;
                                            req.Remark = $"{data.DevName.ToString()}-{devName}";
                                            // soIndex stays a new, empty socketInfo when no named
                                            // socket matched, and null when Find missed. A null
                                            // soIndex makes this line throw, which the catch
                                            // reports as a failed row.
                                            req.AutoCreatSPFlag = soIndex.SocketName;
                                            req.SocketParams.Add(0, new VsPortChannelParams()
                                            {
                                                Type = TerminalType.TcpClient,
                                                Param = Google.Protobuf.WellKnownTypes.Any.Pack(tcpClientReq)
                                            });
                                            data.CreateResult = $"{TerminalType.TcpClient.ToString()}-{devName}";

                                            break;
                                        case TerminalType.TcpClient:
                                            var tcpServerReq = new TcpServer2VsPortChannelRequest
                                            {
                                                BindPort = remotePort,
                                                KeepAlive = KeepAliveType.Disable
                                            };
                                            req.SocketParams.Add(0, new VsPortChannelParams()
                                            {
                                                Type = TerminalType.TcpServer,
                                                Param = Google.Protobuf.WellKnownTypes.Any.Pack(tcpServerReq)
                                            });
                                            req.Mac = item.MAC;
                                            req.Remark = $"{data.DevName.ToString()}-{devName}";
                                            req.AutoCreatSPFlag = soIndex.SocketName;
                                            data.CreateResult = $"{TerminalType.TcpServer.ToString()}-{devName}";

                                            break;
                                        // Both UDP roles map to a PC-side UDP endpoint. It binds
                                        // the remote port and sends to the device IP on its local
                                        // port.
                                        case TerminalType.UdpServer:
                                        case TerminalType.UpdClient:
                                            var udpClientReq = new UdpServer2VsPortChannelRequest
                                            {
                                                BindPort = remotePort,
                                                RemoteHost = item.IP.ToString(),
                                                RemotePort = localPort
                                            };
                                            req.SocketParams.Add(0, new VsPortChannelParams()
                                            {
                                                Type = TerminalType.UdpServer,
                                                Param = Google.Protobuf.WellKnownTypes.Any.Pack(udpClientReq)
                                            });
                                            req.Mac = item.MAC;
                                            req.Remark = $"{data.DevName.ToString()}-{devName}";
                                            req.AutoCreatSPFlag = soIndex.SocketName;
                                            data.CreateResult = $"{TerminalType.UdpServer.ToString()}-{devName}";
                                            break;
                                    }
                                    // Ok() is awaited so that an RPC failure lands in the catch
                                    // and marks this row as failed.
                                    await rpcClientManager.GetLanDeviceCommandClient().AddVsPortChannelAsync(req).Ok();//创建虚拟透传串口
                                }
                                catch (Exception ex)
                                {
                                    logHelper.Error("CreatSerialPort failed!", ex);
                                    data.CreateResult = $"CreatSP Failed";
                                }
                                flag++;
                            }
                        }
                        // Once all rows are done the device is reset with AT+Z so that the socket
                        // changes take effect. This happens whether or not any row failed, and
                        // also in network-protocol mode.
                        await udpSocketDeviceManager
                                .SendSocketATCmds(item.Id,
                                48899,
                                TimeSpan.FromMilliseconds(3 * 1000),
                                    1, "AT+Z\r\n");
                        // The connector is removed after the reset, so the device's next command
                        // session starts fresh.
                        udpSocketDeviceManager.DeleteConnector(item);
                    }                 
                }
            }
        }
        /// <summary>
        /// The device kind is worked out from which queries answer. A reply to AT+SOCKB1 marks kind
        /// 2 with AT sockets. No reply to AT+SOCKA1 means network-protocol mode (NetFlag 0). Kind 3
        /// is never changed by these probes.
        /// </summary>
        public async Task<bool> DevParamsQuerySet(DiscoveredDevice devs)
        {
            //创建设备链接
            udpSocketDeviceManager.Clear();
            udpSocketDeviceManager.AddNewConnector(devs, null);
            if (devs.DeviceFlag == 3)
            {
                udpSocketDeviceManager.SendSingle(Encoding.UTF8.GetBytes("www.device-vendor.example"), 0, Encoding.UTF8.GetBytes("www.device-vendor.example").Length, devs.Id, 48899);
                udpSocketDeviceManager.SendSingle(Encoding.UTF8.GetBytes("+ok"), 0, Encoding.UTF8.GetBytes("+ok").Length, devs.Id, 48899);
            }
            else
            {
                await udpSocketDeviceManager
.SendSocketATCmds(devs.Id,
48899,
TimeSpan.FromMilliseconds(3 * 1000),
    1, "WWW.DEVICE-VENDOR.EXAMPLE");
            }
            Thread.Sleep(1000);
            socketInfo socketInfo = new socketInfo();
            ATCommandResult cmdResult = await udpSocketDeviceManager
            .SendSocketATCmds(devs.Id,
            48899,
            TimeSpan.FromMilliseconds(3 * 1000),
                1, $"AT+SOCKB1\r\n");
            if (cmdResult == null)
            {
                // Without a SOCKB1 answer, any kind other than 3 is treated as kind 1.
                if(devs.DeviceFlag != 3)
                devs.DeviceFlag = 1;
            }
            else
            {
                if (cmdResult.QueryResults == null)
                {
                    if(devs.DeviceFlag != 3)
                    devs.DeviceFlag = 1;
                }
                else
                {
                    devs.DeviceFlag = 2;
                    devs.NetFlag = 1;
                    socketInfo.SocketName = "SOCKB1";
                    // The protocol, port and IP are parsed into this entry, which is then stored.
                    // A fresh instance is started so that later entries do not share it.
                    getNetAtSocketInfo(cmdResult, socketInfo, devs.IP.ToString());
                    devs.socketInfos.Add(socketInfo);
                    socketInfo = new socketInfo();
                }
            }
            #region 查询netflag
            if(devs.DeviceFlag != 3)
            {
                cmdResult = await udpSocketDeviceManager
                .SendSocketATCmds(devs.Id,
                48899,
                TimeSpan.FromMilliseconds(3 * 1000),
                    1, $"AT+SOCKA1\r\n");
                socketInfo.SocketName = "SOCKA1";
                if (cmdResult == null)
                {
                    devs.NetFlag = 0;
                    udpSocketDeviceManager
                        .DeleteConnector(devs);
                    udpSocketDeviceManager
                        .AddNewConnector(devs, GetBroadcastIP());
                    NetCmdResult cmdRes = await udpSocketDeviceManager
                        .SendSocketNetCmds(devs.Id,
                        1500,
                        TimeSpan.FromMilliseconds(10000),
                            1, devs.MAC, NetCmdSetBasicType.QueryPortsParams, "admin", "admin",
                            0);
                    // A network-protocol device that answers neither protocol ends the query with
                    // false.
                    if (cmdRes == null)
                    {
                        return false;
                    }
                    socketInfo.SocketRemotePort = cmdRes.PortParams.RemotePort;
                    socketInfo.SocketLocalPort = cmdRes.PortParams.LocalPort;
                    // WorkMode values 0..4 map to UDPC, TCPC, UDPS, TCPS and HTPC. Client modes
                    // record the PC's address, server modes the device's own. Any other value
                    // leaves the protocol unset.
                    switch (cmdRes.PortParams.WorkMode)
                    {
                        case 0:
                            socketInfo.SocketProtol = "UDPC";
                            socketInfo.SocketIP = devs.LocalIP.ToString();
                            break;
                        case 1:
                            socketInfo.SocketProtol = "TCPC";
                            socketInfo.SocketIP = devs.LocalIP.ToString();
                            break;
                        case 2:
                            socketInfo.SocketProtol = "UDPS";
                            socketInfo.SocketIP = devs.IP.ToString();
                            break;
                        case 3:
                            socketInfo.SocketProtol = "TCPS";
                            socketInfo.SocketIP = devs.IP.ToString();
                            break;
                        case 4:
                            socketInfo.SocketProtol = "HTPC";
                            socketInfo.SocketIP = devs.LocalIP.ToString();
                            break;
                    }
                    devs.socketInfos.Add(socketInfo);
                    socketInfo = new socketInfo();
                }
                else
                {
                    devs.NetFlag = 1;
                    getNetAtSocketInfo(cmdResult, socketInfo, devs.IP.ToString());
                    devs.socketInfos.Add(socketInfo);
                    socketInfo = new socketInfo();
                }
            }           
            else
            {
                devs.NetFlag = 1;
            }
            #endregion
    

            // The blocks read here are kept only in these locals. CreatSerialPort reads them again
            // for itself.
            byte[] ReadPortsBuf = new byte[63];
            byte[] ReadBasicBuf = new byte[67];
            //网络模式查询
            if (devs.NetFlag == 0)
            {
                udpSocketDeviceManager
                        .DeleteConnector(devs);
                udpSocketDeviceManager
                        .AddNewConnector(devs, GetBroadcastIP());
                NetCmdResult cmdResult1 = await udpSocketDeviceManager
    .SendSocketNetCmds(devs.Id,
    1500,
    TimeSpan.FromMilliseconds(10000),
        1, devs.MAC, NetCmdSetBasicType.QueryPortsParams, "admin", "admin",
        0);
                if (cmdResult1 == null)
                {
                    return false;
                }
                ReadPortsBuf = cmdResult1.Raw.HexStrTobyte().AsSpan().Slice(67, 63).ToArray();
                ReadBasicBuf = cmdResult1.Raw.HexStrTobyte().AsSpan().Slice(0, 67).ToArray();
                // In the basic block a DHCP field of 0 means DHCP is on. The field must parse as
                // an integer.
                devs.IsDHCP = int.Parse(cmdResult1.BaseParams.DHCP) == 0;
            }
            else//AT模式查询
            {
                //设置透传模式
                if (devs.DeviceFlag == 3)
                {
                    udpSocketDeviceManager.SendSingle(Encoding.UTF8.GetBytes("www.device-vendor.example"), 0, Encoding.UTF8.GetBytes("www.device-vendor.example").Length, devs.Id, 48899);
                    udpSocketDeviceManager.SendSingle(Encoding.UTF8.GetBytes("+ok"), 0, Encoding.UTF8.GetBytes("+ok").Length, devs.Id, 48899);
                }
                else
                {
                    await udpSocketDeviceManager
                 .SendSocketATCmds(devs.Id,
                 48899,
                 TimeSpan.FromMilliseconds(3 * 1000),
                     1, "WWW.DEVICE-VENDOR.EXAMPLE");
                }
                Thread.Sleep(1000);

                #region 查询dhcpflag
                cmdResult = await udpSocketDeviceManager
                     .SendSocketATCmds(devs.Id,
                     48899,
                     TimeSpan.FromMilliseconds(3 * 1000),
                         1, $"AT+WANN\r\n");
                if (cmdResult == null)
                {
                    return false;
                }
                if (cmdResult.Type == ATCommandResultType.ERR)
                {
                    return false;
                }
                // IsDHCP is only ever set to true here, so a value left true from earlier survives
                // a static reply.
                if (cmdResult.QueryResults[0] == "DHCP")
                {
                    devs.IsDHCP = true;
                }
                #endregion
            }
            //设备参数识别
            if (devs.DeviceFlag == 2)
            {
                // Only kind 2 has the extra SOCKA2 and SOCKB2 sockets. A missing reply to either
                // ends the query with false, even though the earlier sockets are already stored.
                cmdResult = await udpSocketDeviceManager
            .SendSocketATCmds(devs.Id,
            48899,
            TimeSpan.FromMilliseconds(3 * 1000),
                1, $"AT+SOCKA2\r\n");
                if (cmdResult == null)
                {
                    return false;
                }
                socketInfo.SocketName = "SOCKA2";
                getNetAtSocketInfo(cmdResult, socketInfo, devs.IP.ToString());
                devs.socketInfos.Add(socketInfo);
                socketInfo = new socketInfo();
                cmdResult = await udpSocketDeviceManager
            .SendSocketATCmds(devs.Id,
            48899,
            TimeSpan.FromMilliseconds(3 * 1000),
                1, $"AT+SOCKB2\r\n");
                if (cmdResult == null)
                {
                    return false;
                }
                socketInfo.SocketName = "SOCKB2";
                getNetAtSocketInfo(cmdResult, socketInfo, devs.IP.ToString());
                devs.socketInfos.Add(socketInfo);
                socketInfo = new socketInfo();
            }
            else if (devs.DeviceFlag == 3)//wifi模式
            {
                cmdResult = await udpSocketDeviceManager
                .SendSocketATCmds(devs.Id,
                48899,
                TimeSpan.FromMilliseconds(3 * 1000),
                    1, $"AT+WMODE\r\n");
                if (cmdResult == null)
                {
                    return false;
                }
                // An AP work mode is recorded as DHCP. This later selects the DHCP keyword and the
                // TCP server rule in CreatSerialPort.
                if (cmdResult.QueryResults[0] == "AP")
                {
                    devs.IsDHCP = true;
                }
                cmdResult = await udpSocketDeviceManager
                .SendSocketATCmds(devs.Id,
                48899,
                TimeSpan.FromMilliseconds(3 * 1000),
                    1, $"AT+NETP\r\n");
                socketInfo.SocketName = "SOCKA1";
                if (cmdResult == null)
                {
                    return false;
                }
                // The AT+NETP reply holds protocol, role, port and address at indexes 0..3, so it
                // must carry four items.
                socketInfo.SocketIP = cmdResult.QueryResults[3];
                if (cmdResult.QueryResults[0] == "TCP")
                {
                    if(cmdResult.QueryResults[1].ToUpper() == "SERVER")
                    {
                        socketInfo.SocketProtol = "TCPS";
                    }
                    else
                    {
                        socketInfo.SocketProtol = "TCPC";
                    }
                }
                else
                {
                    if (cmdResult.QueryResults[1].ToUpper() == "SERVER")
                    {
                        socketInfo.SocketProtol = "UDPS";
                    }
                    else
                    {
                        socketInfo.SocketProtol = "UDPC";
                    }
                }
                // Client modes keep the port as the remote port, server modes as the local port,
                // matching getNetAtSocketInfo.
                switch (socketInfo.SocketProtol)
                {
                    case "TCPC":
                    case "UDPC":
                    case "HTPC":
                        socketInfo.SocketRemotePort = int.Parse(cmdResult.QueryResults[2]);
                        break;
                    case "TCPS":
                    case "UDPS":
                        socketInfo.SocketLocalPort = int.Parse(cmdResult.QueryResults[2]);
                        break;
                }
                devs.socketInfos.Add(socketInfo);
                socketInfo = new socketInfo();
                cmdResult = await udpSocketDeviceManager
                .SendSocketATCmds(devs.Id,
                48899,
                TimeSpan.FromMilliseconds(3 * 1000),
                    1, $"AT+NETPB\r\n");
                if (cmdResult == null)
                {
                    return false;
                }
                socketInfo.SocketName = "SOCKB1";
                // The second socket on this kind is only ever recorded as a client, TCP or UDP.
                if (cmdResult.QueryResults[0] == "TCP")
                {
                    socketInfo.SocketProtol = "TCPC";
                }
                else
                {
                    socketInfo.SocketProtol = "UDPC";
                }
                cmdResult = await udpSocketDeviceManager
                .SendSocketATCmds(devs.Id,
                48899,
                TimeSpan.FromMilliseconds(3 * 1000),
                    1, $"AT+TCPPTB\r\n");
                if (cmdResult == null)
                {
                    return false;
                }
                socketInfo.SocketRemotePort = int.Parse(cmdResult.QueryResults[0]);
                cmdResult = await udpSocketDeviceManager
                .SendSocketATCmds(devs.Id,
                48899,
                TimeSpan.FromMilliseconds(3 * 1000),
                    1, $"AT+TCPADDB\r\n");
                if (cmdResult == null)
                {
                    return false;
                }
                socketInfo.SocketIP = cmdResult.QueryResults[0];
                devs.socketInfos.Add(socketInfo);
            }
            return true;
        }

        /// <summary>
        /// Returns the COM names from COM1 to COM255 that are not currently present, in ascending
        /// order.
        /// </summary>
        private static List<string> GetComs()
        {
            var creatCOMs = new List<string>();
            string[] ports = SerialPort.GetPortNames();
            // The candidates are COM1..COM255, minus any name the system currently reports. Ports
            // created during this run are not re-checked, which is why flag walks the list
            // instead.
            for (int i = 1; i < 256; i++)
            {
                string portName = $"COM{i}";
                bool portExist = ports.Contains(portName);
                if (!portExist)
                {
                    creatCOMs.Add(portName);
                }
            }
            return creatCOMs;
        }
        /// <summary>
        /// The AT socket reply holds protocol at index 0 and port at index 2. Client modes store
        /// the port as remote and leave the IP unset. Server modes store the device IP and the port
        /// as local. Other protocols set only the protocol.
        /// </summary>
        private void getNetAtSocketInfo(ATCommandResult cmdResult, socketInfo socketInfo, string devIp)
        {
            socketInfo.SocketProtol = cmdResult.QueryResults[0];
            switch (socketInfo.SocketProtol)
            {
                case "TCPC":
                case "UDPC":
                case "HTPC":
                    socketInfo.SocketRemotePort = int.Parse(cmdResult.QueryResults[2]);
                    break;
                case "TCPS":
                case "UDPS":
                    socketInfo.SocketIP = devIp;
                    socketInfo.SocketLocalPort = int.Parse(cmdResult.QueryResults[2]);
                    break;
            }
        }
        /// <summary>
        /// Returns the interface context of the added temporary address, or 0 when none was added
        /// or an error occurred. The new address is recorded in temporaryIPs against the device IP
        /// so it can be removed later.
        /// </summary>
        private ulong AddVirNetIp(string vDevIp, string vDevMask, DiscoveredDevice discoveredDevice/*输入参数为字符串形式的IP地址和子网掩码*/)
        {

            try
            {
                //ip、子网掩码为设备ip、虚拟ip情况
                //1、遍历本机ip，那个ip匹配当前设备
                //2、如果都不匹配，添加当前设备相同子网网关的ip
                ulong FiNteContext = 0;//网卡标识符

                string tempIp;
                //判断是否需要删除IP地址，防止大量
                if (temporaryIPs.Count > 0)
                {
                    // Earlier temporary addresses added for this same device IP are removed first,
                    // so repeated attempts do not pile up addresses on the adapter.
                    List<TemporaryIP> exDevip = temporaryIPs.FindAll((tx) =>
                    {
                        return tx.devIp == vDevIp;
                    });
                    if (exDevip.Count > 0)
                    {
                        // The loop walks backwards because items are removed from exDevip as it
                        // goes.
                        for (int i = exDevip.Count - 1; i >= 0; i--)
                        {
                            AdaptersHelper.DeleteIpAddressToInterface(exDevip[i].NTEContext);
                            temporaryIPs.Remove(exDevip[i]);
                            exDevip.RemoveAt(i);
                        }
                    }
                }
                //查询ip是否占用
                do
                {
                    // The candidate is redrawn until it does not appear in the ARP table, the same
                    // rule CreatSerialPort uses.
                    FiNteContext = 0;
                    tempIp = AdaptersHelper.TemporaryIP(vDevIp);
                    //判断arp中是否存在，进行循环
                } while (AdaptersHelper.GetARPResult().Contains(tempIp));

                if (adapterInfos.Count > 0)
                {
                    List<IPAddress> iPAddresses = new List<IPAddress>();
                    //1、遍历本机ip列表
                    for (int i = 0; i < adapterInfos.Count; i++)
                    {
                        // The temporary address goes on the adapter that holds the device's
                        // current LocalIP. With no such adapter, nothing is added and 0 is
                        // returned.
                        if (adapterInfos[i].ipaddress.Exists((tx) =>
                        {
                            return tx.ToString() == discoveredDevice.LocalIP.ToString();
                        }))
                        {
                            uint res = AdaptersHelper.AddIpAddressToInterface(tempIp, vDevMask, adapterInfos[i].InterfaceIndex, out FiNteContext/*网卡标识符*/, out ulong NTEInstance);
                            logHelper?.Debug($"AddIpAddressToInterface[{res}] {vDevIp} {vDevMask} {adapterInfos[i].InterfaceIndex} {FiNteContext} {NTEInstance}");
                            discoveredDevice.LocalTempIp = IPAddress.Parse(tempIp);
                            TemporaryIP temporaryIP = new TemporaryIP();
                            temporaryIP.devIp = vDevIp;
                            temporaryIP.NTEContext = FiNteContext;
                            temporaryIP.tempIp = tempIp;
                            temporaryIPs.Add(temporaryIP);
                            // LocalIP is then reset to the first non-temporary address of that
                            // adapter, so the device is still pointed at a lasting address.
                            iPAddresses = adapterInfos[i].ipaddress;
                            break;
                        }
                    }
                    foreach (IPAddress ip in iPAddresses)
                    {
                        if (!temporaryIPs.Exists((tx) =>
                        {
                            return tx.tempIp == ip.ToString();
                        }))
                        {
                            discoveredDevice.LocalIP = ip;
                            break;
                        }
                    }
                }
                return FiNteContext;
            }

            catch (Exception ex)
            {
                logHelper.Error($"AddVirNetIp {vDevIp} {vDevMask} failed!", ex);
                return 0;
            }
        }

        #region 配置文件解析
        private string GetM0Netsearch()
        {
            // .Result waits synchronously for the configuration file. A missing section or value
            // falls back to the built-in default.
            return configHelper.GetJsonFileConfigAsync<SearchConfig>("search").Result?.M0Netsearch ?? DEFAULT_M0_NET_SEARCH;
        }
        private string GetM4search()
        {
            return configHelper.GetJsonFileConfigAsync<SearchConfig>("search").Result?.M4search ?? DEFAULT_M4_SEARCH;
        }
        private string GetM0search()
        {
            return configHelper.GetJsonFileConfigAsync<SearchConfig>("search").Result?.M0search ?? DEFAULT_M0_SEARCH;
        }
        private string GetWIFIsearch()
        {
            return configHelper.GetJsonFileConfigAsync<SearchConfig>("search").Result?.WIFIsearch ?? DEFAULT_WIFI_SEARCH;
        }
        private IPAddress GetBroadcastIP()
        {
            // The same "BroadcastIP" setting as the search; unset, the limited broadcast.
            return IPAddress.TryParse(configHelper.GetJsonFileConfigAsync<SearchConfig>("search").Result?.BroadcastIP, out IPAddress ip) ? ip : IPAddress.Broadcast;
        }
        #endregion

        /// <summary>
        /// Search callbacks may arrive from several searches at once, so the list is updated under
        /// a lock. A device seen again is matched by Id and refreshed in place, which keeps its
        /// object identity and socket data.
        /// </summary>
        private Task AddSearchedDevice(DiscoveredDevice device)
        {
            return Task.Run(() =>
            {
                lock (LocalDevicesLocker)
                {
                    var existDevice = SearchedDevices.Find((tx) =>
                    {
                        return tx.Id == device.Id;
                    });
                    if (existDevice != null)
                    {
                        existDevice.IP = device.IP;
                        existDevice.Name = device.Name;
                        existDevice.Ver = device.Ver;
                        // Once a device has been recorded with kind 1, later replies do not change
                        // its kind. Any other kind is overwritten by the newest reply.
                        if (existDevice.DeviceFlag != 1)
                        {
                            existDevice.DeviceFlag = device.DeviceFlag;
                        }
                    }
                    else
                    {
                        SearchedDevices.Add(device);
                    }
                }
            });
        }

    }
}
