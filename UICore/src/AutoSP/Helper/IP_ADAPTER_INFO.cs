using System;
using System.Runtime.InteropServices;

namespace UICore.AutoSP.Helper
{
    /// <summary>
    /// iphlpapi's IP_ADAPTER_INFO, one node of the list GetAdaptersInfo fills (chained by pNext).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct IP_ADAPTER_INFO
    {
        public IntPtr pNext;
        public int ComboIndex;
        // MAX_ADAPTER_NAME_LENGTH + 4
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string AdapterName;
        // MAX_ADAPTER_DESCRIPTION_LENGTH + 4
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
        public string Description;
        public int AddressLength;
        // MAX_ADAPTER_ADDRESS_LENGTH
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Address;
        public int Index;
        public int Type;
        public int DhcpEnabled;
        public IntPtr CurrentIpAddress;
        public IP_ADDR_STRING IpAddressList;
        public IP_ADDR_STRING GatewayList;
        public IP_ADDR_STRING DhcpServer;
        public int HaveWins;
        public IP_ADDR_STRING PrimaryWinsServer;
        public IP_ADDR_STRING SecondaryWinsServer;
        // time_t, 64 bits wide
        public long LeaseObtained;
        public long LeaseExpires;
    }

    /// <summary>
    /// iphlpapi's IP_ADDRESS_STRING: a dotted IPv4 address in 16 ANSI characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct IP_ADDRESS_STRING
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Address;
    }
}
