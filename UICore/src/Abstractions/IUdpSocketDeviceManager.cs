using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Common.Models.ATCommands;
using UICore.AutoSP.Devices;
using UICore.NetProtocol;

namespace UICore.Abstractions
{
    /// <summary>
    /// One UDP connector per discovered device, with AT text and network-protocol exchanges over
    /// it. A failed exchange gives null.
    /// </summary>
    public interface IUdpSocketDeviceManager
    {
        void AddNewConnector(DiscoveredDevice device, IPAddress remoteIP = null);

        void Clear();

        void DeleteConnector(DiscoveredDevice device);

        void SendSingle(byte[] buf, int bufIndex, int bufLength, string devId, int devport);

        Task<ATCommandResult> SendSocketATCmds(string devid, int devport, TimeSpan timeout,
            uint repeatTimes, string cmd, Encoding encoding = null);

        Task<NetCmdResult> SendSocketNetCmds(string devid, int devport, TimeSpan timeout,
            uint repeatTimes, string mac, byte cmd, string usrname, string pwd,
            int sendFlag, byte[] buf = null, Encoding encoding = null);
    }
}
