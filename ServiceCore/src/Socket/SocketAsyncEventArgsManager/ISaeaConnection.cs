using System;
using System.Collections.Generic;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    /// <summary>
    /// One socket endpoint of SAEAManager; Send gives the send handles to wait on.
    /// </summary>
    internal interface ISaeaConnection
    {
        void Start();
        void Stop();
        IEnumerable<long> Send(long? clientHandle, byte[] data, int offset, int count);
        void SetSocketOption(Action<System.Net.Sockets.Socket> action);
    }

    public delegate void TcpServerStatusChangedHandler(TcpServerStatusChanged e);

    public delegate void TcpClientStatusChangedHandler(TcpClientStatusChanged e);

    public delegate void UdpServerStatusChangedHandler(UdpServerStatusChanged e);

    internal struct UdpClientOption
    {
        public System.Net.EndPoint remoteEp;
    }
}
