/*
 * Describes a device found on the network, checking that its MAC, serial and name are not empty
 * and that its IP is not null; the version may be empty.
 */
using Common.Utils;
using System;
using System.Net;
using System.Net.NetworkInformation;

namespace Common.Models
{
    public class DiscoveredDevice
    {
        private PhysicalAddress mac;

        public DiscoveredDevice(IPAddress iP, string mac, string sn, string name, string ver)
        {
            if (string.IsNullOrEmpty(mac))
            {
                throw new ArgumentException("message", nameof(mac));
            }
            if (string.IsNullOrEmpty(sn))
            {
                throw new ArgumentException("message", nameof(sn));
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("message", nameof(name));
            }

            IP = iP ?? throw new ArgumentNullException(nameof(iP));
            // The MAC string is cleaned before parsing. If cleaning fails, PhysicalAddress.None is
            // stored, so MAC then gives an empty string rather than throwing.
            if (TextUtil.TryWashingMacString(mac, out string str))
                this.mac = PhysicalAddress.Parse(str);
            else
                this.mac = PhysicalAddress.None;
            Sn = sn;
            Name = name;
            Ver = ver;
        }

        public IPAddress IP { get; }
        /// <summary>
        /// The serial number is used as the device's identity.
        /// </summary>
        public string Id => Sn;
        public string MAC { get => mac.ToString(); }
        public string Sn { get; }
        public string Name { get; }
        public string Ver { get; }
    }
}
