/*
 * Listens on option.bindEp and serves many TCP clients, each registered in clients under a handle
 * numbered from 1. Start runs an accept loop on the thread pool that issues one pooled accept at a
 * time and waits on acceptCts, which ProcessAccept completes with the new client's receive event
 * args; the loop then spawns a receive loop per client. Received bytes go to the channel writer as
 * TcpServerData tagged with the client handle. A failed or empty read removes and closes the
 * client, and Send writes to one client or to all of them.
 */
using Common.Abstractions;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Threading.Channels;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager {
    internal class TcpServer : ISaeaConnection {
        private const string LOG_GROUP = nameof(TcpServer);
        private readonly SaeaPool saeaPool;
        private readonly BufferManager bufferManager;
        private readonly ChannelWriter<ISocketData> receiver;
        private readonly long handle;
        private readonly SAEAManager.TcpServerOption option;
        private readonly ISimpleLogger logger;
        private System.Net.Sockets.Socket listenSocket;
        private int numConnectedSockets;
        /// <summary>
        /// Set by Stop; it ends the accept loop and every receive loop at their next check, and
        /// makes late accepts go straight back to the pool.
        /// </summary>
        private bool closeFlag;
        /// <summary>
        /// Last handle given out; Interlocked.Increment makes the first client 1 and keeps handles
        /// unique across accept threads.
        /// </summary>
        private long clientHandle;
        /// <summary>
        /// Receive event args per live client, keyed by handle; Send looks clients up here and
        /// CloseClientSocket removes them.
        /// </summary>
        private ConcurrentDictionary<long, SocketAsyncEventArgs> clients;
        /// <summary>
        /// Replaced per pass of the accept loop; ProcessAccept completes it with the accepted
        /// client's receive event args.
        /// </summary>
        private System.Threading.Tasks.TaskCompletionSource<SocketAsyncEventArgs> acceptCts;
        private event TcpServerStatusChangedHandler onStatusChanged;

        public TcpServer(SaeaPool saeaPool, BufferManager bufferManager, ChannelWriter<ISocketData> receiver, long handle, SAEAManager.TcpServerOption option, ISimpleLogger logger) {
            this.saeaPool = saeaPool ?? throw new System.ArgumentNullException(nameof(saeaPool));
            this.bufferManager = bufferManager ?? throw new System.ArgumentNullException(nameof(bufferManager));
            this.receiver = receiver ?? throw new System.ArgumentNullException(nameof(receiver));
            this.handle = handle;
            this.option = option;
            this.logger = logger ?? throw new System.ArgumentNullException(nameof(logger));
            clients = new ConcurrentDictionary<long, SocketAsyncEventArgs>();
            // The socket is created, configured for keep-alive and bound here, so a bind failure
            // throws from the constructor; Start only begins listening.
            listenSocket = new System.Net.Sockets.Socket(option.bindEp.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            this.logger.Verbose($"tcp server keep_alive {option.KeepAlive}", "DefaultVerbose");
            SocketHelper.SetKeepAlive(listenSocket, option.KeepAlive, (uint)option.KeepAliveTime, (uint)option.KeepAliveInterval);
            listenSocket.Bind(option.bindEp);
        }

        [method: System.Diagnostics.CodeAnalysis.SuppressMessage("Major Bug", "S3877:Exceptions should not be thrown from unexpected methods", Justification = "边界检查")]
        public event TcpServerStatusChangedHandler OnStatusChanged {
            add {
                onStatusChanged += value;
            }
            remove {
                onStatusChanged -= value;
            }
        }

        public void Start() {
            listenSocket.Listen(option.backlog);
            logger.Verbose($"{handle} listening on {option.bindEp}", LOG_GROUP);
            onStatusChanged?.Invoke(new TcpServerStatusChanged(TcpServerStatusChanged.TcpServerStatus.Listening));

            _ = System.Threading.Tasks.Task.Run(async () => {
                while (!closeFlag) {
                    acceptCts = new System.Threading.Tasks.TaskCompletionSource<SocketAsyncEventArgs>();

                    var acceptEventArg = saeaPool.Get(Accept_Completed, SaeaGetFlag.Accept, null);
                    // A false return means the accept finished synchronously without raising
                    // Accept_Completed, so it is processed here.
                    if (!listenSocket.AcceptAsync(acceptEventArg)) {
                        ProcessAccept(acceptEventArg);
                    }

                    // Waiting here keeps at most one accept outstanding; the next one is issued
                    // only after this client is registered.
                    var readEventArgs = await acceptCts.Task;

                    // Each client gets its own loop with one read outstanding; it stops when
                    // ProcessReceive reports -1 for a failed or empty read, or when closeFlag is
                    // set.
                    _ = System.Threading.Tasks.Task.Run(async () => {
                        while (!closeFlag) {
                            ((AsyncUserToken)readEventArgs.UserToken).ReceiveTCS = new System.Threading.Tasks.TaskCompletionSource<int>();
                            if (!((AsyncUserToken)readEventArgs.UserToken).Socket.ReceiveAsync(readEventArgs)) {
                                ProcessReceive(readEventArgs);
                            }

                            if (await ((AsyncUserToken)readEventArgs.UserToken).ReceiveTCS.Task < 0) {
                                break;
                            }
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Client sockets are shut down in both directions rather than closed, and their pending
        /// reads are left to finish through ProcessReceive. Handlers are cleared after raising
        /// Stop, so events from those completions reach no subscriber.
        /// </summary>
        public void Stop() {
            closeFlag = true;
            foreach (var saea in clients.Values) {
                if (saea.UserToken is AsyncUserToken userToken) {
                    try {
                        userToken.Socket.Shutdown(SocketShutdown.Both);
                    }
                    catch (System.Exception) {
                        // throws if client process has already closed
                    }
                }
            }

            clients.Clear();
            listenSocket.Close();

            onStatusChanged?.Invoke(new TcpServerStatusChanged(TcpServerStatusChanged.TcpServerStatus.Stop));
            onStatusChanged = null;
        }

        /// <summary>
        /// With a handle, sends to that client or throws KeyNotFoundException if it is not
        /// registered; with null, sends the same bytes to every registered client, returning an
        /// empty list when there are none. Send handles are listed in the order the sends were
        /// issued.
        /// </summary>
        public System.Collections.Generic.IEnumerable<long> Send(long? clientHandle, byte[] data, int offset, int count) {
            var ids = new System.Collections.Generic.List<long>();
            if (clientHandle.HasValue) {
                if (clients.TryGetValue(clientHandle.Value, out var saea)) {
                    var token = (AsyncUserToken)saea.UserToken;
                    var writeEventArgs = saeaPool.Get(IO_Completed, SaeaGetFlag.Send, token);
                    writeEventArgs.SetBuffer(data, offset, count);

                    ids.Add(((AsyncUserToken)writeEventArgs.UserToken).SendHandle);

                    if (!token.Socket.SendAsync(writeEventArgs)) {
                        ProcessSend(writeEventArgs);
                    }
                }
                else {
                    throw new System.Collections.Generic.KeyNotFoundException("clientHandle not found");
                }
            }
            else {
                foreach (var saea in clients.Values) {
                    var token = (AsyncUserToken)saea.UserToken;
                    var writeEventArgs = saeaPool.Get(IO_Completed, SaeaGetFlag.Send, token);
                    writeEventArgs.SetBuffer(data, offset, count);

                    ids.Add(((AsyncUserToken)writeEventArgs.UserToken).SendHandle);

                    if (!token.Socket.SendAsync(writeEventArgs)) {
                        ProcessSend(writeEventArgs);
                    }
                }
            }

            return ids;
        }

        /// <summary>
        /// Only the listening socket is passed to the action; accepted client sockets are not.
        /// </summary>
        public void SetSocketOption(System.Action<System.Net.Sockets.Socket> action) {
            action.Invoke(this.listenSocket);
        }

        private void ProcessAccept(SocketAsyncEventArgs e) {
            var num = System.Threading.Interlocked.Increment(ref numConnectedSockets);
            logger.Verbose($"Client connection accepted. There are {num} clients connected to the server", LOG_GROUP);
            onStatusChanged?.Invoke(new TcpServerStatusChanged(TcpServerStatusChanged.TcpServerStatus.Accepted, num));

            var readEventArgs = saeaPool.Get(IO_Completed, SaeaGetFlag.Recv, null);
            ((AsyncUserToken)readEventArgs.UserToken).Socket = e.AcceptSocket;
            var curHandle = System.Threading.Interlocked.Increment(ref clientHandle);
            ((AsyncUserToken)readEventArgs.UserToken).ClientHandle = curHandle;

            _ = clients.TryAdd(curHandle, readEventArgs);

            // The accept operation is returned to the pool once its socket has been taken.
            saeaPool.Return(e, Accept_Completed, SaeaGetFlag.Accept);
            // Completing acceptCts releases the accept loop to start this client's receive loop
            // and issue the next accept.
            _ = acceptCts?.TrySetResult(readEventArgs);
        }

        private void ProcessReceive(SocketAsyncEventArgs e) {
            var token = e.UserToken as AsyncUserToken;

            // Zero bytes means the client closed its side and is treated like an error.
            if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success) {
                // The data carries the server handle, the client handle, token.Memory, the byte
                // count and the buffer manager; TryWrite's result is ignored.
                _ = receiver.TryWrite(new TcpServerData(handle, token.ClientHandle, token.Memory, e.BytesTransferred, bufferManager));
                bufferManager.SetBuffer(e);
                token.ReceiveTCS.TrySetResult(0);
            }
            else {
                // -1 is set before the close so the client's receive loop breaks instead of
                // issuing another read on the returned event args.
                token.ReceiveTCS.TrySetResult(-1);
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

        private void Accept_Completed(object sender, SocketAsyncEventArgs e) {
            // After Stop an accepted connection is not registered; only the accept event args goes
            // back to the pool.
            if (closeFlag) {
                saeaPool.Return(e, Accept_Completed, SaeaGetFlag.Accept);
            }
            else {
                ProcessAccept(e);
            }
        }

        private void IO_Completed(object sender, SocketAsyncEventArgs e) {
            // determine which type of operation just completed and call the associated handler
            switch (e.LastOperation) {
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
                // Removal happens inside the try before the shutdown, so the client is
                // unregistered even if the shutdown throws.
                _ = clients.TryRemove(token.ClientHandle, out _);
                token.Socket.Shutdown(SocketShutdown.Send);
            }
            catch (System.Exception) {
                // throws if client process has already closed
            }

            token.Socket.Close();

            // decrement the counter keeping track of the total number of clients connected to the server
            var num = System.Threading.Interlocked.Decrement(ref numConnectedSockets);

            // Free the SocketAsyncEventArg so they can be reused by another client
            saeaPool.Return(e, IO_Completed, SaeaGetFlag.Recv);
            logger.Verbose($"A client has been disconnected from the server. There are {num} clients connected to the server", LOG_GROUP);
            // A disconnect is reported with the Accepted status and the reduced count, e.g. 2
            // clients becoming 1 raise Accepted with ClientCount 1.
            onStatusChanged?.Invoke(new TcpServerStatusChanged(TcpServerStatusChanged.TcpServerStatus.Accepted, num));
        }
    }
}
