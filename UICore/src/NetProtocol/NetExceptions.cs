/*
 * Defines the result of a network parameter command. NetCmdResult bundles a result type, an error
 * message, a base settings group, a port settings group and the raw reply text. NetCmdIndex and
 * NetCmdInfo are internal and have no members beyond a parameterless constructor.
 */
using System;

namespace UICore.NetProtocol
{
    class NetCmdIndex
    {
        public NetCmdIndex()
        {
        }

      
    }
    class NetCmdInfo
    {
        public NetCmdInfo()
        {
            
        }
    }
    /// <summary>
    /// Its properties are fixed at construction. The BaseParams and PortParams it references have
    /// setters and can still be changed.
    /// </summary>
    public class NetCmdResult
    {
        public NetCmdResult(NetCommandResultType type, string errorMessage, BaseParams baseParams, PortParams portParams, string raw)
        {
            this.Type = type;
            this.ErrorMessage = errorMessage;
            this.BaseParams = baseParams;
            this.PortParams = portParams;
            this.Raw = raw;
        }

        public NetCommandResultType Type { get; }

        public string ErrorMessage { get; }
        public BaseParams BaseParams { get; }
        public PortParams PortParams { get; }

        public string Raw { get; }
    }
    /// <summary>
    /// Every setting here is stored as a string exactly as passed, with no parsing or validation.
    /// </summary>
    public class BaseParams
    {
        public string DHCP { get; set; }
        public string DevIP { get; set; }
        public string GateWay { get; set; }
        public string RFC2217 { get; set; }

        public BaseParams(string dhcp,string devIP,string gateWay, string rfc2217)
        {
            this.DHCP = dhcp;
            this.DevIP = devIP;
            this.GateWay = gateWay;
            this.RFC2217 = rfc2217;
        }
    }
    /// <summary>
    /// Ports and the work mode are plain ints with no range checks. The remote address is an
    /// IPAddress, so a parse of that value has to succeed before one is built.
    /// </summary>
    public class PortParams
    {
        public int LocalPort { get; set; }
        public int RemotePort { get; set; }
        public System.Net.IPAddress RemoteIP { get; set; }
        public int WorkMode { get; set; }
        public PortParams(int localPort, int remotePort, System.Net.IPAddress remoteIP, int workMode)
        {
            this.LocalPort = localPort;
            this.RemotePort = remotePort;
            this.RemoteIP = remoteIP;
            this.WorkMode = workMode;
        }
    }
}
