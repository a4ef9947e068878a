/*
 * Runs one bound UDP socket for SAEAManager. Start raises the Start status and runs StartReceive
 * on a pool task. That loop posts one ReceiveFromAsync at a time and waits on a per-turn
 * TaskCompletionSource, which ProcessReceive completes. Each datagram is written to the shared
 * channel writer as UdpServerData tagged with this handle. Send posts SendToAsync with pooled args
 * and returns their send handle. Stop sets the flag, closes the socket, raises Stop and drops all
 * subscribers.
 */
using Common.Abstractions;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    /// <summary>
    /// A UDP socket bound to option.bindEp, receiving datagrams from any sender in a loop and
    /// sending datagrams to option.remoteEp.
    /// </summary>
    internal class UdpServer : ISaeaConnection
    {
        private const string LOG_GROUP = nameof(UdpServer);
        private readonly SaeaPool saeaPool;
        private readonly BufferManager bufferManager;
        private readonly ChannelWriter<ISocketData> receiver;
        /// <summary>
        /// Tags this endpoint in log lines and in every UdpServerData written to the receiver.
        /// </summary>
        private readonly long handle;
        private readonly SAEAManager.UdpServerOption option;
        private readonly ISimpleLogger logger;
        private readonly System.Net.Sockets.Socket serverSocket;
        private readonly AsyncUserToken userToken;
        /// <summary>
        /// The loop checks this only at the top of each turn. A receive already posted ends when
        /// Close makes it fail; the loop's catch then continues, and the next check exits.
        /// </summary>
        private bool stopFlag;

        public UdpServer(SaeaPool saeaPool, BufferManager bufferManager, ChannelWriter<ISocketData> receiver, long handle, SAEAManager.UdpServerOption option, ISimpleLogger logger)
        {
            this.saeaPool = saeaPool ?? throw new System.ArgumentNullException(nameof(saeaPool));
            this.bufferManager = bufferManager ?? throw new System.ArgumentNullException(nameof(bufferManager));
            this.receiver = receiver ?? throw new System.ArgumentNullException(nameof(receiver));
            this.handle = handle;
            this.option = option;
            this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            // The socket is created and bound here, so a bind failure throws from the constructor
            // before Start can run.
            serverSocket = new System.Net.Sockets.Socket(option.bindEp.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            serverSocket.Bind(option.bindEp);
            // Every send shares this one token; it is passed to saeaPool.Get for each SendTo.
            userToken = new AsyncUserToken { Socket = serverSocket };
        }

        public event UdpServerStatusChangedHandler OnStatusChanged;

        public void Start()
        {
            OnStatusChanged?.Invoke(new UdpServerStatusChanged(UdpServerStatusChanged.UdpServerStatus.Start));
            // Not awaited; receive failures stay inside the loop and never reach the caller of
            // Start.
            _ = System.Threading.Tasks.Task.Run(StartReceive);
        }

        public void Stop()
        {
            stopFlag = true;
            serverSocket.Close();
            OnStatusChanged?.Invoke(new UdpServerStatusChanged(UdpServerStatusChanged.UdpServerStatus.Stop));
            // After Stop, no later status event reaches the earlier subscribers.
            OnStatusChanged = null;
        }

        public System.Collections.Generic.IEnumerable<long> Send(long? clientHandle, byte[] data, int offset, int count)
        {
            // Every datagram goes to option.remoteEp; clientHandle is not read.
            var writeEventArgs = saeaPool.Get(IO_Completed, SaeaGetFlag.SendTo, userToken, option.remoteEp);
            // SetBuffer keeps a reference to the caller's array rather than a copy, so data is
            // read when the send runs.
            writeEventArgs.SetBuffer(data, offset, count);

            // The handle is read before posting, because ProcessSend may hand the args back to the
            // pool as soon as the send finishes.
            var id = ((AsyncUserToken)writeEventArgs.UserToken).SendHandle;
            // A false result means the send finished synchronously and Completed will not fire, so
            // the completion work runs here.
            if (!serverSocket.SendToAsync(writeEventArgs))
            {
                ProcessSend(writeEventArgs);
            }
            return [id];
        }

        public void SetSocketOption(System.Action<System.Net.Sockets.Socket> action)
        {
            action.Invoke(serverSocket);
        }

        private async System.Threading.Tasks.Task StartReceive()
        {
            logger.Verbose($"{handle} bound {serverSocket.LocalEndPoint} => {option.remoteEp}", LOG_GROUP);

            while (!stopFlag)
            {
                var readEventArgs = saeaPool.Get(IO_Completed, SaeaGetFlag.RecvForm);
                // ReceiveFromAsync needs a RemoteEndPoint of the socket's family. The wildcard
                // with port 0 accepts any sender; on completion it holds the sender's address.
                readEventArgs.RemoteEndPoint = new IPEndPoint(option.bindEp.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                var token = (AsyncUserToken)readEventArgs.UserToken;
                token.Socket = serverSocket;
                // A fresh source each turn, so a completion from the previous receive cannot
                // release this wait.
                token.ReceiveTCS = new System.Threading.Tasks.TaskCompletionSource<int>();
                try
                {
                    if (!serverSocket.ReceiveFromAsync(readEventArgs))
                    {
                        ProcessReceive(readEventArgs);
                    }
                    // Rethrows the SocketException that ProcessReceive set on failure, which sends
                    // control to the catch below.
                    await token.ReceiveTCS.Task;
                }
                catch (System.Exception)
                {
                    // A failed receive (ProcessReceive has returned its args) is not the end: a
                    // datagram to a closed remote port makes Windows report a reset here.
                    continue;
                }

                // Reached only on success; on failure ProcessReceive has already returned the
                // args, so they go back exactly once.
                saeaPool.Return(readEventArgs, IO_Completed, SaeaGetFlag.RecvForm);
            }
        }

        private void ProcessReceive(SocketAsyncEventArgs e)
        {
            var token = e.UserToken as AsyncUserToken;

            // A zero-byte datagram also takes the failure branch. With SocketError.Success it
            // becomes a SocketException with code 0.
            if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
            {
                // The bytes are handed on before the args are re-buffered and the loop is
                // released, so the next receive cannot overwrite them. If TryWrite returns false,
                // the datagram is dropped.
                _ = receiver.TryWrite(new UdpServerData(handle, e.RemoteEndPoint, token.Memory, e.BytesTransferred, bufferManager));
                bufferManager.SetBuffer(e, 1500);
                token.ReceiveTCS.TrySetResult(0);
            }
            else
            {
                token.ReceiveTCS.TrySetException(new SocketException((int)e.SocketError));
                saeaPool.Return(e, IO_Completed, SaeaGetFlag.RecvForm);
            }
        }

        private void ProcessSend(SocketAsyncEventArgs e)
        {
            // A send completion only returns its args to the pool; its SocketError is not looked
            // at.
            saeaPool.Return(e, IO_Completed, SaeaGetFlag.SendTo);
        }

        /// <summary>
        /// The pool gives this single handler to both receive and send args, so it dispatches on
        /// LastOperation.
        /// </summary>
        private void IO_Completed(object sender, SocketAsyncEventArgs e)
        {
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.ReceiveFrom:
                    ProcessReceive(e);
                    break;

                case SocketAsyncOperation.SendTo:
                    ProcessSend(e);
                    break;

                default:
                    throw new System.ArgumentException("The last operation completed on the socket was not a receive or send");
            }
        }
    }
}
