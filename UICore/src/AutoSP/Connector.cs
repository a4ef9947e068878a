/*
 * Wraps one bound UDP socket used to talk to a single remote IP. The constructor binds to a local
 * address and port and starts a polling receive loop at once; every datagram that arrives, from
 * any sender, is copied into a UdpRecvEventArgs and raised through OnReceived. Send writes to the
 * fixed remote IP on a port chosen per call. Disposing cancels the loop and closes the socket.
 */
using Common.Abstractions;
using System;
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UICore.AutoSP
{

    /// <summary>
    /// Carries a datagram's sender and an exact-length copy of its payload; both must be non-null.
    /// </summary>
    internal class UdpRecvEventArgs : EventArgs
    {
        private readonly EndPoint ipep;
        private readonly byte[] recvBuf;
        public UdpRecvEventArgs(EndPoint ipep, byte[] recvBuf)
        {
            this.ipep = ipep ?? throw new ArgumentNullException(nameof(ipep));
            this.recvBuf = recvBuf ?? throw new ArgumentNullException(nameof(recvBuf));
        }

        public EndPoint RemoteEP => ipep;

        public byte[] Recv => recvBuf;
    }

    internal class Connector : IDisposable
    {
        public delegate void UdpRecvEventHandler(object sender, UdpRecvEventArgs e);

        private const string LOG_GROUP = "DeviceAutoSP_UDP";

        private readonly ISimpleLogger logger;

        internal event UdpRecvEventHandler OnReceived;

        private readonly IPAddress ip;
        private CancellationTokenSource cts;
        private Task recvTask;
        private Socket socket;

        internal Connector(ISimpleLogger logger, IPAddress ip, IPAddress bindIP, int bindPort)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.ip = ip ?? throw new ArgumentNullException(nameof(ip));

            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            IPEndPoint ipep = new IPEndPoint(bindIP, bindPort);
            socket.Bind(ipep);

            cts = new CancellationTokenSource();
            // RecvLoop runs synchronously up to its first await, so the constructor performs one
            // Available poll before returning.
            recvTask = RecvLoop();
        }

        private async Task RecvLoop()
        {
            // One EndPoint is reused; ReceiveFrom replaces it with each datagram's sender.
            EndPoint ipep = new IPEndPoint(IPAddress.Any, 0);
            while (!cts.Token.IsCancellationRequested)
            {
                // Polling instead of a blocking receive lets the loop notice cancellation within
                // about 100 ms.
                if (socket.Available > 0)
                {
                    // The pool may hand back a larger array than Available, so only the first n
                    // bytes are copied out; the rented array is returned in finally even when a
                    // handler throws.
                    var data = ArrayPool<byte>.Shared.Rent(socket.Available);
                    try
                    {
                        int n = socket.ReceiveFrom(data, ref ipep);
                        // Handlers run on the receive loop, and an exception from one or from the
                        // receive is logged without stopping the loop.
                        OnReceived?.Invoke(this, new UdpRecvEventArgs(ipep, data.AsSpan().Slice(0, n).ToArray()));
                    }
                    catch (Exception e)
                    {
                        logger.Error("fire UdpRecvEvent failed!", e, LOG_GROUP);
                    }
                    finally
                    {
                        ArrayPool<byte>.Shared.Return(data);
                    }
                }
                // The delay follows every pass, including one that read a datagram, so at most
                // about ten datagrams a second are drained.
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// bufIndex and bugLength select the slice sent; once set, the broadcast option stays on
        /// for the socket's life.
        /// </summary>
        public void Send(byte[] send, int bufIndex, int bugLength, int devPort)
        {
            if (ip.Equals(IPAddress.Broadcast))
            {
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            }
            socket.SendTo(send, bufIndex, bugLength, SocketFlags.None, new IPEndPoint(ip, devPort));
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Each cleanup step has its own try so one failure does not skip the rest; disposedValue
        /// makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        cts.Cancel();
                    }
                    catch { }
                    try
                    {
                        cts.Dispose();
                    }
                    catch { }
                    try
                    {
                        socket.Close();
                    }
                    catch { }
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Explicit implementation: callers must cast to IDisposable, as the manager does.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion

    }

}
