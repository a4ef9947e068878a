/*
 * Describes one device found by a network scan: its address, MAC, name, version and flag, plus the
 * local IP and port it was seen through and a list of its socket settings. The constructor rejects
 * an empty MAC and a null device or local IP, normalises the MAC text before parsing it, and
 * starts with no temporary local IP and an empty socket list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using Common.Abstractions;

namespace UICore.AutoSP.Devices
{
    public class DiscoveredDevice
    {
        private PhysicalAddress mac;

        public DiscoveredDevice(IPAddress iP, string mac, string name, string ver, int deviceFlag, IPAddress localip, int localport, IPAddress subMask)
        {
            if (string.IsNullOrEmpty(mac))
            {
                throw new ArgumentException("message", nameof(mac));
            }
            IP = iP ?? throw new ArgumentNullException(nameof(iP));
            LocalIP = localip ?? throw new ArgumentNullException(nameof(localip));

            // When the MAC text can't be cleaned the address falls back to PhysicalAddress.None,
            // so every such device gets the same MAC and Id.
            if (Common.Utils.TextUtil.TryWashingMacString(mac, out string newmac))
            {
                this.mac = PhysicalAddress.Parse(newmac);
            }
            else
            {
                this.mac = PhysicalAddress.None;
            }
            Name = name;
            Ver = ver;
            DeviceFlag = deviceFlag;
            LocalPort = localport;
            // subMask is not null-checked, unlike the two other addresses.
            SubMask = subMask;
            LocalTempIp = null;
            socketInfos = new List<socketInfo>();
        }

        public IPAddress IP { get; set; }
        /// <summary>
        /// Id is the MAC text, so two devices with the same MAC share an Id.
        /// </summary>
        public string Id => MAC;
        public string MAC { get => mac.ToString(); }
        public string Name { get; set; }
        public string Ver { get; set; }
        public int DeviceFlag { get; set; }
        public IPAddress LocalIP { get; set; }
        public int LocalPort { get; set; }
        public IPAddress LocalTempIp { get; set; }
        public IPAddress SubMask { get; set; }
        public List<socketInfo> socketInfos { get; set; }
        public int NetFlag { get; set; }

        public bool IsDHCP { get; set; }
    }

    public class socketInfo
    {
        /// <summary>
        /// sock名称
        /// </summary>
        public string SocketName { get; set; }
        /// <summary>
        /// sock协议
        /// </summary>
        public string SocketProtol { get; set; }
        /// <summary>
        /// sock IP
        /// </summary>
        public string SocketIP { get; set; }
        /// <summary>
        /// sock 本地端口
        /// </summary>
        public int SocketLocalPort { get; set; }
        /// <summary>
        /// sock 目的端口
        /// </summary>
        public int SocketRemotePort { get; set; }
    }
}
