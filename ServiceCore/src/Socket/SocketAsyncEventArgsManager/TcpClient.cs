/*
 * Keeps one outgoing TCP connection to option.remoteEp, reconnecting after a failed connect or a
 * disconnect when option.reConnect is set and Stop has not been called. Each attempt runs
 * ReConnect on the thread pool: it builds a fresh socket, issues a pooled connect and awaits
 * connectCts, which ProcessConnect completes with a receive event args or cancels. A receive loop
 * then keeps one read outstanding, waiting on the token's ReceiveTCS, and ProcessReceive forwards
 * each read to the channel writer as TcpClientData.
 */
using Common.Abstractions;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using System.Net.Sockets;
using System.Threading.Channels;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    internal class TcpClient(
        SaeaPool saeaPool,
        BufferManager bufferManager,
        ChannelWriter<ISocketData> receiver,
        long handle,
        SAEAManager.TcpClientOption option,
        ISimpleLogger logger) : ISaeaConnection
    {
        private const string LOG_GROUP = nameof(TcpClient);
        /// <summary>
        /// The null checks run during construction, so a missing pool, buffer manager, channel
        /// writer or logger throws ArgumentNullException; option is taken as given.
        /// </summary>
        private readonly SaeaPool saeaPool = saeaPool ?? throw new System.ArgumentNullException(nameof(saeaPool));
        private readonly BufferManager bufferManager = bufferManager ?? throw new System.ArgumentNullException(nameof(bufferManager));
        private readonly ChannelWriter<ISocketData> receiver = receiver ?? throw new System.ArgumentNullException(nameof(receiver));
        private readonly long handle = handle;
        private readonly SAEAManager.TcpClientOption option = option;
        private readonly ISimpleLogger logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
        /// <summary>
        /// Created anew on every ReConnect, which disposes the previous one, so it stays null until
        /// the first connect attempt has run.
        /// </summary>
        private System.Net.Sockets.Socket clientSocket;
        /// <summary>
        /// Set only by Stop; it stops the receive loop and keeps failed connects and disconnects
        /// from starting another reconnect.
        /// </summary>
        private bool stopFlag;
        /// <summary>
        /// 0 before the first connect, 1 while connected, 2 once disconnected for good, 3 while a
        /// reconnect is pending; Send works only at 1.
        /// </summary>
        private int state;
        private AsyncUserToken userToken;
        /// <summary>
        /// Replaced at the start of each ReConnect; ProcessConnect sets its result to the receive
        /// event args on success or cancels it on failure.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<SocketAsyncEventArgs> connectCts;
        private event TcpClientStatusChangedHandler onStatusChanged;

        [method: System.Diagnostics.CodeAnalysis.SuppressMessage("Major Bug", "S3877:Exceptions should not be thrown from unexpected methods", Justification = "边界检查")]
        public event TcpClientStatusChangedHandler OnStatusChanged
        {
            add {
                onStatusChanged += value;
            }
            remove {
                onStatusChanged -= value;
            }
        }

        public void Start() {
            onStatusChanged?.Invoke(new TcpClientStatusChanged(TcpClientStatusChanged.TcpClientStatus.Connecting));
            StartConnected();
        }

        /// <summary>
        /// clientSocket is only set once ReConnect has run, so Stop needs that to have happened.
        /// Handlers are cleared after the close, so status changes raised from here on reach no
        /// subscriber.
        /// </summary>
        public void Stop() {
            stopFlag = true;
            clientSocket.Close();

            onStatusChanged = null;
        }

        /// <summary>
        /// clientHandle is ignored. Returns null unless connected, otherwise one send handle from
        /// the pooled send event args; a synchronous send is finished here by ProcessSend.
        /// </summary>
        public System.Collections.Generic.IEnumerable<long> Send(long? clientHandle, byte[] data, int offset, int count) {
            if (state != 1 || userToken == null) {
                return null;
            }

            var saea = saeaPool.Get(IO_Completed, SaeaGetFlag.Send, userToken);
            saea.SetBuffer(data, offset, count);

            var id = ((AsyncUserToken)saea.UserToken).SendHandle;
            if (!userToken.Socket.SendAsync(saea)) {
                ProcessSend(saea);
            }

            return [id];
        }

        /// <summary>
        /// The action runs only while the socket reports Connected; otherwise it is skipped
        /// silently.
        /// </summary>
        public void SetSocketOption(System.Action<System.Net.Sockets.Socket> action) {
            if (clientSocket.Connected) {
                action.Invoke(clientSocket);
            }
        }

        private void StartConnected() {
            System.Threading.Tasks.Task.Run(ReConnect).ContinueWith(HandleReConnectTask);
        }

        private void ProcessConnect(SocketAsyncEventArgs e) {
            if (e.SocketError == SocketError.Success) {
                logger.Verbose($"{handle} connected {e.ConnectSocket.LocalEndPoint} => {option.remoteEp}", LOG_GROUP);
                onStatusChanged?.Invoke(new TcpClientStatusChanged(TcpClientStatusChanged.TcpClientStatus.Connected));
                // The pooled receive event args gets the connected socket on its token, and that
                // token becomes userToken before state is set to 1, so Send sees a token once it
                // sees state 1.
                var saea = saeaPool.Get(IO_Completed, SaeaGetFlag.Recv);
                ((AsyncUserToken)saea.UserToken).Socket = e.ConnectSocket;
                userToken = (AsyncUserToken)saea.UserToken;

                saeaPool.Return(e, IO_Completed, SaeaGetFlag.Connect);
                System.Threading.Interlocked.Exchange(ref state, 1);

                connectCts?.TrySetResult(saea);
            }
            else {
                logger.Verbose($"{handle} connected {option.remoteEp} failed with {e.SocketError}.", LOG_GROUP);
                // Cancelling makes the awaiting ReConnect end as canceled, logged as a warning; a
                // further attempt starts a fresh ReConnect with its own connectCts.
                connectCts?.TrySetCanceled();
                if (!stopFlag && option.reConnect) {
                    saeaPool.Return(e, IO_Completed, SaeaGetFlag.Connect);
                    onStatusChanged?.Invoke(new TcpClientStatusChanged(TcpClientStatusChanged.TcpClientStatus.ReConnecting));
                    System.Threading.Interlocked.Exchange(ref state, 3);
                    System.Threading.Tasks.Task.Run(ReConnect).ContinueWith(HandleReConnectTask);
                }
                else {
                    saeaPool.Return(e, IO_Completed, SaeaGetFlag.Connect);
                    System.Threading.Interlocked.Exchange(ref state, 2);
                    onStatusChanged?.Invoke(new TcpClientStatusChanged(TcpClientStatusChanged.TcpClientStatus.DisConnected));
                }
            }
        }

        private void ProcessReceive(SocketAsyncEventArgs e) {
            var token = e.UserToken as AsyncUserToken;

            // A read of zero bytes means the peer closed the connection, and is handled like an
            // error.
            if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success) {
                // The data object takes token.Memory, the byte count and the buffer manager;
                // TryWrite's result is ignored, so data the channel does not accept is dropped.
                _ = receiver.TryWrite(new TcpClientData(handle, token.Memory, e.BytesTransferred, bufferManager));
                bufferManager.SetBuffer(e);
                // Completing ReceiveTCS lets the receive loop issue the next read on the same
                // event args.
                token.ReceiveTCS.TrySetResult(0);
            }
            else {
                CloseClientSocket(e);
            }
        }

        private void ProcessSend(SocketAsyncEventArgs e) {
            if (e.SocketError == SocketError.Success) {
                saeaPool.Return(e, IO_Completed, SaeaGetFlag.Send);
            }
            else {
                CloseSendClientSocket(e);
            }
        }

        private void IO_Completed(object sender, SocketAsyncEventArgs e) {
            // determine which type of operation just completed and call the associated handler
            switch (e.LastOperation) {
                case SocketAsyncOperation.Connect:
                // After Stop, a late connect completion only returns its event args and raises
                // nothing.
                if (stopFlag) {
                    saeaPool.Return(e, IO_Completed, SaeaGetFlag.Connect);
                }
                else {
                    ProcessConnect(e);
                }
                break;

                case SocketAsyncOperation.Receive:
                ProcessReceive(e);
                break;

                case SocketAsyncOperation.Send:
                ProcessSend(e);
                break;

                default:
                throw new System.ArgumentException("The last operation completed on the socket was not a receive or send");
            }
        }

        private void CloseSendClientSocket(SocketAsyncEventArgs e) {
            saeaPool.Return(e, IO_Completed, SaeaGetFlag.Send);
        }

        private void CloseClientSocket(SocketAsyncEventArgs e) {
            var token = e.UserToken as AsyncUserToken;

            // close the socket associated with the client
            try {
                token.Socket.Shutdown(SocketShutdown.Send);
            }
            catch (System.Exception) {
                // throws if client process has already closed
            }

            token.Socket.Close();
            // Cancelling ReceiveTCS makes the pending await in the receive loop throw, ending that
            // loop.
            token.ReceiveTCS.TrySetCanceled();

            // Free the SocketAsyncEventArg so they can be reused by another client
            saeaPool.Return(e, IO_Completed, SaeaGetFlag.Recv);
            logger.Verbose("Client has been disconnected from the server", "DefaultVerbose");

            // The same reconnect-or-give-up choice as a failed connect: state 3 and a new
            // ReConnect, or state 2 and DisConnected.
            if (!stopFlag && option.reConnect) {
                System.Threading.Interlocked.Exchange(ref state, 3);
                onStatusChanged?.Invoke(new TcpClientStatusChanged(TcpClientStatusChanged.TcpClientStatus.ReConnecting));
                System.Threading.Tasks.Task.Run(ReConnect).ContinueWith(HandleReConnectTask);
            }
            else {
                System.Threading.Interlocked.Exchange(ref state, 2);
                onStatusChanged?.Invoke(new TcpClientStatusChanged(TcpClientStatusChanged.TcpClientStatus.DisConnected));
            }
        }

        private async System.Threading.Tasks.Task ReConnect() {
            // A new completion source per attempt, created before the connect is issued so a
            // synchronous completion has one to complete.
            connectCts = new System.Threading.Tasks.TaskCompletionSource<SocketAsyncEventArgs>();

            if (clientSocket != null) {
                clientSocket.Dispose();
            }

            logger.Verbose($"Tcp client keep_alive {option.KeepAlive}", "DefaultVerbose");
            clientSocket = new System.Net.Sockets.Socket(option.remoteEp.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // The option values are cast to uint; SocketHelper throws if either time is zero while
            // keep-alive is on.
            SocketHelper.SetKeepAlive(clientSocket, option.KeepAlive, (uint)option.KeepAliveTime, (uint)option.KeepAliveInterval);

            var connectEventArg = saeaPool.Get(IO_Completed, SaeaGetFlag.Connect, null, option.remoteEp);
            connectEventArg.RemoteEndPoint = option.remoteEp;

            if (!clientSocket.ConnectAsync(connectEventArg)) {
                ProcessConnect(connectEventArg);
            }

            var readEventArgs = await connectCts.Task;

            // Only one receive is outstanding at a time: each pass installs a new ReceiveTCS,
            // issues the read, and waits for ProcessReceive or CloseClientSocket to settle it
            // before looping.
            _ = System.Threading.Tasks.Task.Run(async () => {
                while (!stopFlag) {
                    var token = readEventArgs.UserToken as AsyncUserToken;
                    if (token == null) {
                        break;
                    }

                    token.ReceiveTCS = new System.Threading.Tasks.TaskCompletionSource<int>();
                    if (!token.Socket.ReceiveAsync(readEventArgs)) {
                        ProcessReceive(readEventArgs);
                    }

                    await token.ReceiveTCS.Task;
                }
            });
        }

        /// <summary>
        /// Used as the continuation of every ReConnect task; it logs the outcome and does not
        /// rethrow, so faults stop here.
        /// </summary>
        private System.Threading.Tasks.Task HandleReConnectTask(System.Threading.Tasks.Task task) {
            if (task.IsFaulted) {
                logger.Error($"Reconnection task faulted: {task.Exception}", task.Exception, LOG_GROUP);
            }
            else if (task.IsCanceled) {
                logger.Warning($"Reconnection task was canceled", LOG_GROUP);
            }
            else if (task.IsCompleted) {
                logger.Information($"Reconnection task completed successfully", LOG_GROUP);
            }

            return System.Threading.Tasks.Task.CompletedTask;
        }
    }
}
