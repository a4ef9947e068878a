/*
 * Windows network adapter helpers built on NetworkInterface, iphlpapi and the arp tool. Adapters
 * can be listed two ways, each giving interface index, description, MAC and IPv4 addresses; extra
 * IPv4 addresses can be added to an interface and removed again; and string helpers build a
 * temporary address in a device's first three octets and test whether two masked addresses match
 * in their first three octets. An address added with AddIpAddressToInterface is removed by passing
 * its returned NTE context to DeleteIpAddressToInterface, a value TemporaryIP has a field for.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
namespace UICore.AutoSP.Helper
{
    public static class AdaptersHelper
    {
        private const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        /// <summary>
        /// Return codes from the native adapter query; GetAdapters acts only on
        /// ERROR_BUFFER_OVERFLOW, by retrying with a larger buffer, and on zero for success.
        /// </summary>
        private const int ERROR_BUFFER_OVERFLOW = 111;
        private const int ERROR_NO_DATA = 232;
        private const int ERROR_INVALID_DATA = 13;
        private const int MAX_ADAPTER_NAME_LENGTH = 256;
        private const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
        private const int MIB_IF_TYPE_OTHER = 1;
        private const int MIB_IF_TYPE_ETHERNET = 6;
        private const int MIB_IF_TYPE_TOKENRING = 9;
        private const int MIB_IF_TYPE_FDDI = 15;
        private const int MIB_IF_TYPE_PPP = 23;
        private const int MIB_IF_TYPE_LOOPBACK = 24;
        private const int MIB_IF_TYPE_SLIP = 28;
        #region 动态添加,删除ip地址
        //自动添加ip地址的开始端口
        private const int localPort = 1901;
        //动态添加ip地址
        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern uint AddIPAddress(uint address, uint ipMask, int ifIndex, out IntPtr nteContext, out IntPtr nteInstance);
        //动态删除ip地址
        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern uint DeleteIPAddress(IntPtr NTEContext);
        /// <summary>
        /// 动态向网卡添加指定ip地址
        /// </summary>
        /// <param name="ipAddress">要添加的ip地址</param>
        /// <param name="subnetMask">要添加的ip地址的掩码</param>
        /// <param name="ifIndex">网卡ifIndex</param>
        /// <param name="nteContext">网卡NTEContext</param>
        /// <param name="nteInstance">网卡NTEInstance</param>
        /// <returns></returns>
        public static uint AddIpAddressToInterface(string ipAddress, string subnetMask, int ifIndex, out ulong nteContext, out ulong nteInstance)
        {
            // IPAddress.Parse throws on text that isn't an address, before any native call is
            // made. BitConverter.ToUInt32 packs the four address bytes as they sit in memory,
            // keeping the network byte order the native call reads.
            IPAddress ip1 = IPAddress.Parse(ipAddress);
            IPAddress ip2= IPAddress.Parse(subnetMask);
            //网卡NTEContext
            IntPtr context = new IntPtr(0);
            //网卡NTEInstance
            IntPtr instance = new IntPtr(0);
            //AddIPAddress
            var ip_sts = AddIPAddress(BitConverter.ToUInt32(ip1.GetAddressBytes(), 0), BitConverter.ToUInt32(ip2.GetAddressBytes(), 0), ifIndex, out context, out instance);
            // The status is returned as the native result unchanged, zero meaning success;
            // nteContext must be kept to remove this address later.
            nteContext = (UInt64)context.ToInt64();
            nteInstance = (UInt64)instance.ToInt64();
            return ip_sts;
        }

        /// <summary>
        /// 动态从指定从网卡上删除ip地址
        /// </summary>
        /// <param name="NTEContext">网卡NTEContext</param>
        /// <returns></returns>
        public static uint DeleteIpAddressToInterface(UInt64 NTEContext)
        {
            // Passes the stored context back as a native pointer and returns the native status
            // code.
            return DeleteIPAddress(new IntPtr((Int64)NTEContext));
        }
        #endregion
        // 获取计算机上的本地接口信息
        //<summary>
        //读取系统适配器信息（网卡默认配置），如IP 地址、子网掩码、网关服务器地址、DNS 服务器地址、DHCP 服务器等。
        //</summary> 
        //<param name="pAdapterInfo">IntPtr类型的适配器信息</param> 
        //<returns>指向适配器信息</returns>
        // pInfo    将要读取的信息存入 pInfo
        // pBufOutSize  pInfo 缓冲区的字节数，f函数返回时该参数的值会被设置为读取的数据大小
        [DllImport("iphlpapi.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
        public static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref long pBufOutLen);
       
        /// <summary>
        /// 方法1
        /// 使用NetworkInterface获取所有网络接口
        /// 获取所有网卡的IP4地址、子接口索引、MAC这三种网卡参数
        /// </summary>
        /// <returns></returns>
        public static List<AdapterInfo> GetAdaptersInfo()
        {
            // 首先初始化一个存放网卡信息的list
            List<AdapterInfo> netCardInfoList = new List<AdapterInfo>();
            // 判断电脑有几块网卡，每块网卡对应一个 NetworkInterface 对象
            // 使用 NetworkInterface.GetAllNetworkInterfaces（）;可以取得网卡名称及描述等信息
            // 使用 IPInterfaceProperties.GetIPv4Properties() 可以取得网卡索引
            // 使用 GetPhysicalAddress() 可以取得网卡的 MAC 地址
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Every interface yields an entry, even with no IPv4 support or no addresses:
                // InterfaceIndex then stays 0, ipaddress stays empty, and MAC stays null when the
                // adapter reports no physical address.
                var adapterInfo = new AdapterInfo();
                // 网卡IP地址列表赋初值
                adapterInfo.ipaddress = new List<IPAddress>();

                // MAC地址
                if (adapter.GetPhysicalAddress().ToString() != "")
                {
                    adapterInfo.MAC = adapter.GetPhysicalAddress().ToString();
                }

                // 网卡名称描述
                adapterInfo.Description = adapter.Description;

                //网口索引
                if (adapter.Supports(NetworkInterfaceComponent.IPv4))
                {
                    adapterInfo.InterfaceIndex = adapter.GetIPProperties().GetIPv4Properties().Index;
                }

                // IPv4地址列表
                foreach (UnicastIPAddressInformation unicast in adapter.GetIPProperties().UnicastAddresses)
                {
                    // IPv4地址
                    if ((unicast.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        && (unicast.DuplicateAddressDetectionState == DuplicateAddressDetectionState.Preferred))
                    {
                        // Only IPv4 addresses in the Preferred duplicate-detection state are kept,
                        // so tentative or duplicate addresses are left out.
                        adapterInfo.ipaddress.Add(unicast.Address);
                    }
                }



                netCardInfoList.Add(adapterInfo);
            }
            return netCardInfoList;
        }
        /// <summary>
        /// 方法2
        /// 使用IP_ADAPTER_INFO 获取MACAddress ，IpAddressList.IpAddress 
        /// 这两个函数对于IP解决
        /// 可以获得Description,MAC,索引三个参数
        /// </summary>
        /// <returns></returns>
        public static List<AdapterInfo> GetAdapters()
        {
            List<AdapterInfo> adapterInfos = new List<AdapterInfo>();

            //调用GetAdaptersInfo()，获取缓冲区大小
            long structSize = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
            // The first call passes a buffer for one record; on ERROR_BUFFER_OVERFLOW the native
            // call writes the needed size into structSize, which sizes the reallocation and the
            // second call. Any other nonzero result returns an empty list.
            IntPtr pArray = Marshal.AllocHGlobal(new IntPtr(structSize)); // 分配非托管内存块
            // GetAdaptersInfo方法读取系统适配器信息（网卡默认配置），方法返回值multicast，
            int multicast = GetAdaptersInfo(pArray, ref structSize);

            //如果获取缓冲区大小失败
            if (multicast == ERROR_BUFFER_OVERFLOW)
            {
                // 按所需大小重新分配非托管内存块
                pArray = Marshal.ReAllocHGlobal(pArray, new IntPtr(structSize));
                // 重新获取
                multicast = GetAdaptersInfo(pArray, ref structSize);
            }
            // 返回0表示调用成功
            if (multicast == 0)
            {
                // p walks the native linked list held inside pArray through pNext until it is
                // zero, which is why pArray is freed only after the loop.
                IntPtr p = pArray; // 用于遍历链表的指针
                do
                {
                    AdapterInfo adapterInfo = new AdapterInfo();

                    IP_ADAPTER_INFO ip_instance = Marshal.PtrToStructure<IP_ADAPTER_INFO>(p);
                    if (!ip_instance.IpAddressList.IpAddress.Address.ToString().Contains("0.0.0.0"))
                    {
                        // 71为无线网卡
                        if (ip_instance.Type==71||ip_instance.Type==MIB_IF_TYPE_ETHERNET)
                        {
                            adapterInfo.ipaddress = new List<IPAddress>();
                            adapterInfo.ipaddress.Add(IPAddress.Parse(ip_instance.IpAddressList.IpAddress.Address.ToString()));
                            // Formats the first AddressLength bytes as upper-case hex pairs joined
                            // by dashes, e.g. bytes 0x00, 0x1A, 0x2B give "00-1A-2B".
                            adapterInfo.MAC = string.Join("-", Enumerable.Range(0, ip_instance.AddressLength).Select(s => string.Format("{0:X2}", ip_instance.Address[s])));
                            adapterInfo.Description = ip_instance.Description;
                            adapterInfo.InterfaceIndex = ip_instance.Index;
                            adapterInfos.Add(adapterInfo);
                        }
                    }

                    // 获取下一个节点
                    p = ip_instance.pNext;
                }
                while (p != IntPtr.Zero);

                // 释放指定的非托管内存块
                Marshal.FreeHGlobal(pArray);
            }
            else
            {
                // 释放指定的非托管内存块
                Marshal.FreeHGlobal(pArray);
            }

            return adapterInfos;
        }

        /// <summary>
        /// arp -a 的结果
        /// </summary>
        /// <returns></returns>
        public static string GetARPResult()
        {
            // Runs arp -a with no window and redirected output, reads all of it, and closes the
            // process handle in finally; a start or read failure is rethrown wrapped, with the
            // original as the inner exception.
            Process proc = null;
            string ret = string.Empty;
            try
            {
                // 定义StartInfo 对象
                proc = Process.Start(new ProcessStartInfo("arp", "-a")
                {
                    //制订参数
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                });
                //获取结果
                ret = proc.StandardOutput.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw new Exception("IPInfo: Error Retrieving 'arp -a' Results", ex);
            }
            finally
            {
                if (proc != null)
                    proc.Close();
            }
            return ret;
        }

        /// <summary>
        /// 临时生成一个ip地址
        /// </summary>
        /// <param name="devIp">当前设备ip</param>
        /// <returns></returns>
        public static string TemporaryIP(string devIp)
        {
            string addIp = "";
            //按.分离ip地址
            string[] arrIP = devIp.Split('.');
            if (arrIP.Length == 4)
            {
                int num;
                //随机值不能跟现有的ip主机位相同
                do
                {
                    Random random = new Random();
                    num = random.Next(1, 255);
                } while (num == int.Parse(arrIP[3]));
                ///重新拼接ip地址
                addIp = arrIP[0] + "." + arrIP[1] + "." + arrIP[2] + "." + num.ToString();
            }

            return addIp;
        }
        /// <summary>
        /// 判断在同一网段
        /// </summary>
        /// <param name="ip1"></param>
        /// <param name="subnetMask1"></param>
        /// <param name="ip2"></param>
        /// <param name="subnetMask2"></param>
        /// <returns></returns>
        public static bool judgeNetSegment(string ip1, string subnetMask1, string ip2, string subnetMask2)
        {
            try
            {
                int[] intIp1 = AdaptersHelper.ipToBinary(ip1, subnetMask1);
                int[] intIp2 = AdaptersHelper.ipToBinary(ip2, subnetMask2);
                if (intIp1[0] == intIp2[0] && intIp1[1] == intIp2[1] && intIp1[2] == intIp2[2])
                {
                    return true;
                }
            }
            catch
            {

            }
            return false;
        }


        /// <summary>
        /// 计算ip地址和掩码位与转换后的值
        /// </summary>
        /// <param name="ip1">ip地址</param>
        /// <param name="ip2">掩码</param>
        /// <returns></returns>
        public static int[] ipToBinary(string ip1,string ip2)
        {
            int[] inIp = new int[4];
            string[] bitsOr = new string[4];
            //以.分离ip地址
            string[] temp1 = ip1.Split('.');
            //以.分离掩码
            string[] temp2 = ip2.Split('.');
            for (int i = 0; i < inIp.Length; i++)
            {
                bitsOr[i] = DecimalToBinary(int.Parse(temp1[i]) & int.Parse(temp2[i]));
                inIp[i] = Convert.ToInt32(bitsOr[i], 2);
            }
            return inIp;
        }
        /// <summary>
        /// 十进制转二进制
        /// </summary>
        /// <param name="decimalNum">十进制数</param>
        /// <returns></returns>
        public static string DecimalToBinary(int decimalNum)
        {
            // Pads to eight digits with leading zeros, e.g. 5 gives "00000101"; longer results are
            // left as they are.
            string newNum = Convert.ToString(decimalNum, 2);
            //不足8位补0
            while (newNum.Length < 8)
            {
                newNum = "0" + newNum;
            }
            return newNum;
        }
    }

    /// <summary>
    /// 网口信息
    /// </summary>
    public class AdapterInfo
    {
        /// <summary>
        /// 网卡接口
        /// </summary>
        public int InterfaceIndex { get; set; }
        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// mac地址
        /// </summary>
        public string MAC { get; set; }
        /// <summary>
        /// 多ip时以list存储
        /// </summary>
        public List<IPAddress> ipaddress { get; set; }
    }

    /// <summary>
    /// 临时ip地址
    /// </summary>
    public class TemporaryIP
    {
        /// <summary>
        /// 扫到的设备ip地址
        /// </summary>
        public string devIp { get; set; }
        /// <summary>
        /// 动态添加的ip地址的NTE值
        /// </summary>
        public ulong NTEContext { get; set; }
        /// <summary>
        /// 临时ip地址
        /// </summary>
        public string tempIp { get; set; }
    }

    /// <summary>
    /// IPV4地址格式
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct IP_ADDR_STRING
    {
        /// <summary>
        /// Sequential layout with Pack = 4 must match the native record, so field order and types
        /// can't change without breaking marshalling.
        /// </summary>
        public IntPtr pNext;
        public IP_ADDRESS_STRING IpAddress;
        public IP_ADDRESS_STRING Mask;
        public Int32 Context;
        public IP_ADDRESS_STRING Next
        {
            get
            {
                return Marshal.PtrToStructure<IP_ADDRESS_STRING>(pNext);
            }
        }
    }
}
