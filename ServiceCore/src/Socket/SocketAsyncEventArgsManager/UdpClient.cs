/*
 * Sends datagrams to option.remoteEp from a socket bound to an ephemeral local port and reads
 * incoming datagrams in a loop. The constructor creates and binds the socket, so Send works before
 * Start; Start runs StartReceive on the thread pool, which takes a pooled receive-from event args
 * per datagram, waits for ProcessReceive to settle its ReceiveTCS, and returns it to the pool.
 * Datagrams go to the channel writer as UdpClientData.
 */
using Common.Abstractions;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Channels;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    internal class UdpClient : ISaeaConnection
    {
        private const string LOG_GROUP = nameof(UdpClient);
        private SaeaPool saeaPool;
        private BufferManager bufferManager;
        private ChannelWriter<ISocketData> receiver;
        private long handle;
        private UdpClientOption option;
        private readonly ISimpleLogger logger;
        private System.Net.Sockets.Socket clientSocket;
        private bool stopFlag;
        /// <summary>
        /// Shared by every send, carrying the bound socket.
        /// </summary>
        private AsyncUserToken userToken;

        public UdpClient(SaeaPool saeaPool, BufferManager bufferManager, ChannelWriter<ISocketData> receiver, long handle, UdpClientOption option, ISimpleLogger logger)
        {
            this.saeaPool = saeaPool ?? throw new System.ArgumentNullException(nameof(saeaPool));
            this.bufferManager = bufferManager ?? throw new System.ArgumentNullException(nameof(bufferManager));
            this.receiver = receiver ?? throw new System.ArgumentNullException(nameof(receiver));
            this.handle = handle;
            this.option = option;
            this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            clientSocket = new System.Net.Sockets.Socket(option.remoteEp.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            // Port 0 on any address lets the operating system choose the local port.
            clientSocket.Bind(new IPEndPoint(IPAddress.Any, 0));
            userToken = new AsyncUserToken { Socket = clientSocket };
        }

        public void Start() {
            _ = System.Threading.Tasks.Task.Run(StartReceive);
        }

        /// <summary>
        /// Closing the socket makes a pending receive complete with an error, which ends the
        /// receive loop through ProcessReceive.
        /// </summary>
        public void Stop() {
            stopFlag = true;

            clientSocket.Close();
        }

        /// <summary>
        /// clientHandle is ignored; every datagram goes to option.remoteEp, and the returned
        /// sequence holds the one send handle.
        /// </summary>
        public System.Collections.Generic.IEnumerable<long> Send(long? clientHandle, byte[] data, int offset, int count) {
            var writeEventArgs = saeaPool.Get(IO_Completed, SaeaGetFlag.SendTo, userToken, option.remoteEp);
            writeEventArgs.SetBuffer(data, offset, count);

            var id = ((AsyncUserToken)writeEventArgs.UserToken).SendHandle;
            if (!clientSocket.SendToAsync(writeEventArgs)) {
                ProcessSend(writeEventArgs);
            }
            return [id];
        }

        /// <summary>
        /// Does nothing; the action is not called.
        /// </summary>
        public void SetSocketOption(System.Action<System.Net.Sockets.Socket> action) {
            ;
        }

        private async System.Threading.Tasks.Task StartReceive() {
            logger.Verbose($"{handle} connected {clientSocket.LocalEndPoint} => {option.remoteEp}", LOG_GROUP);

            while (!stopFlag) {
                var readEventArgs = saeaPool.Get(IO_Completed, SaeaGetFlag.RecvForm);
                // ReceiveFromAsync needs a RemoteEndPoint to fill in with the sender's address, so
                // a wildcard IPv4 endpoint is set on each pass.
                readEventArgs.RemoteEndPoint = new IPEndPoint(0, 0);
                ((AsyncUserToken)readEventArgs.UserToken).Socket = clientSocket;
                var token = readEventArgs.UserToken as AsyncUserToken;
                if (token == null) {
                    break;
                }

                token.ReceiveTCS = new System.Threading.Tasks.TaskCompletionSource<int>();
                // A synchronous completion raises no IO_Completed, so ProcessReceive runs here.
                if (!token.Socket.ReceiveFromAsync(readEventArgs)) {
                    ProcessReceive(readEventArgs);
                }

                // If ProcessReceive set an exception, this await throws and StartReceive ends
                // faulted; the event args was already returned by CloseClientSocket, so the Return
                // below is skipped.
                await token.ReceiveTCS.Task;

                saeaPool.Return(readEventArgs, IO_Completed, SaeaGetFlag.RecvForm);
            }
        }

        private void ProcessReceive(SocketAsyncEventArgs e) {
            var token = e.UserToken as AsyncUserToken;

            // Unlike the TCP readers there is no byte check, so an empty datagram is passed on
            // with a count of 0.
            if (e.SocketError == SocketError.Success) {
                _ = receiver.TryWrite(new UdpClientData(handle, token.Memory, e.BytesTransferred, bufferManager));
                bufferManager.SetBuffer(e);
                token.ReceiveTCS.TrySetResult(0);
            }
            else {
                // The exception, rather than a result, is what stops the receive loop.
                token.ReceiveTCS.TrySetException(new SocketException((int)e.SocketError));
                CloseClientSocket(e);
            }
        }

        private void ProcessSend(SocketAsyncEventArgs e) {
            if (e.SocketError == SocketError.Success) {
                saeaPool.Return(e, IO_Completed, SaeaGetFlag.SendTo);
            }
            else {
                CloseSendClientSocket(e);
            }
        }

        private void IO_Completed(object sender, SocketAsyncEventArgs e) {
            // determine which type of operation just completed and call the associated handler
            switch (e.LastOperation) {
                case SocketAsyncOperation.ReceiveFrom:
                ProcessReceive(e);
                break;

                case SocketAsyncOperation.SendTo:
                logger.Verbose("SocketAsyncOperation.Send", "DefaultVerbose");
                ProcessSend(e);
                break;

                default:
                throw new System.ArgumentException("The last operation completed on the socket was not a receive or send");
            }
        }

        /// <summary>
        /// A failed send is only returned to the pool; the socket stays open.
        /// </summary>
        private void CloseSendClientSocket(SocketAsyncEventArgs e) {
            saeaPool.Return(e, IO_Completed, SaeaGetFlag.SendTo);
        }

        /// <summary>
        /// Only returns the receive event args and logs; the socket is not closed here.
        /// </summary>
        private void CloseClientSocket(SocketAsyncEventArgs e) {
            // Free the SocketAsyncEventArg so they can be reused by another client
            saeaPool.Return(e, IO_Completed, SaeaGetFlag.RecvForm);
            logger.Verbose($"client has been disconnected from the server.", "DefaultVerbose");
        }
    }
}
