/*
 * Creates TCP and UDP servers and clients, registers each under a numeric handle, and routes their
 * received data and sends. Every connection writes received items into its own unbounded channel,
 * and a background loop per channel passes each item to the caller's OnRecv callback. Sends go
 * through the connection, then wait on the shared SendDispatcher for one success flag per send
 * handle. Shutdown stops a connection and disposes any data still queued so pooled buffers go back
 * to BufferManager.
 */
using Common.Abstractions;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace ServiceCore.Socket.SocketAsyncEventArgsManager
{
    public class SAEAManager
    {
        CancellationTokenSource cts;
        /// <summary>
        /// One counter serves all connection kinds, so a handle identifies a connection regardless
        /// of its type; the first handle is 1.
        /// </summary>
        private long connectionsHandle;
        ConcurrentDictionary<long, ISaeaConnection> connections;
        /// <summary>
        /// Kept so Shutdown can complete and drain the channel belonging to a handle.
        /// </summary>
        ConcurrentDictionary<long, Channel<ISocketData>> dataChannels;

        readonly SaeaPool saeaPool;
        readonly BufferManager bufferManager;
        readonly SendDispatcher sendDispatcher;
        private readonly SAEAManagerOption managerOption;
        private readonly ISimpleLogger logger;

        public SAEAManager(SAEAManagerOption managerOption, ISimpleLogger logger)
        {
            cts = new CancellationTokenSource();
            connections = new ConcurrentDictionary<long, ISaeaConnection>();
            dataChannels = new ConcurrentDictionary<long, Channel<ISocketData>>();

            bufferManager = new BufferManager();
            sendDispatcher = new SendDispatcher();
            // DefaultSAEACount limits how many idle event args the pool keeps, not how many can be
            // in use at once.
            saeaPool = new SaeaPool(managerOption.DefaultSAEACount, bufferManager, sendDispatcher);
            this.managerOption = managerOption ?? throw new ArgumentNullException(nameof(managerOption));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        public struct TcpServerOption
        {
            public EndPoint bindEp;
            public int backlog;
            public bool KeepAlive;
            public ulong KeepAliveTime;
            public ulong KeepAliveInterval;
        }

        /// <summary>
        /// Create tcp server.
        /// </summary>
        /// <returns>tcp server socket handle.</returns>
        public long? CreateTCPServer(TcpServerOption createOption, Action<ISocketData> OnRecv,
            TcpServerStatusChangedHandler statusHandler)
        {
            // The channel and its reader loop exist before the server starts, so data received
            // right after Start already has a destination.
            var handle = Interlocked.Increment(ref connectionsHandle);
            var channel = CreateChannel(handle, OnRecv);
            var server = new TcpServer(saeaPool, bufferManager, channel.Writer, handle, createOption, logger);
            server.OnStatusChanged += statusHandler;
            // Start runs only after the server is registered, so SendAsync and Shutdown can
            // already find the handle.
            if (connections.TryAdd(handle, server))
            {
                server.Start();
                return handle;
            }
            return null;
        }

        public struct TcpClientOption
        {
            public EndPoint remoteEp;
            public bool reConnect;
            public bool KeepAlive;
            public ulong KeepAliveTime;
            public ulong KeepAliveInterval;
        }

        /// <summary>
        /// Create a tcp client.
        /// </summary>
        /// <returns>tcp client socket handle.</returns>
        public long? CreateTCPClient(TcpClientOption option,
            Action<ISocketData> OnRecv,
            TcpClientStatusChangedHandler statusHandler)
        {
            var handle = Interlocked.Increment(ref connectionsHandle);
            var channel = CreateChannel(handle, OnRecv);
            var server = new TcpClient(saeaPool, bufferManager, channel.Writer, handle, option, logger);
            server.OnStatusChanged += statusHandler;
            if (connections.TryAdd(handle, server))
            {
                server.Start();
                return handle;
            }
            return null;
        }
        public struct UdpServerOption
        {
            public EndPoint bindEp;
            public EndPoint remoteEp;
        }

        /// <summary>
        /// Create udp server.
        /// <paramref name="option"/>
        /// </summary>
        /// <returns>udp server socket handle.</returns>
        public long? CreateUdpServer(UdpServerOption option, Action<ISocketData> OnRecv, UdpServerStatusChangedHandler statusHandler)
        {
            var handle = Interlocked.Increment(ref connectionsHandle);
            var channel = CreateChannel(handle, OnRecv);
            var server = new UdpServer(saeaPool, bufferManager, channel.Writer, handle, option, logger);
            server.OnStatusChanged += statusHandler;
            if (connections.TryAdd(handle, server))
            {
                server.Start();
                return handle;
            }
            return null;
        }

        /// <summary>
        /// Create udp client.
        /// </summary>
        /// <returns>udp client socket handle.</returns>
        public long? CreateUdpClient(EndPoint ep, Action<ISocketData> OnRecv)
        {
            var handle = Interlocked.Increment(ref connectionsHandle);
            var channel = CreateChannel(handle, OnRecv);
            // UdpClient gets no status handler, unlike the other three connection kinds.
            var client = new UdpClient(saeaPool, bufferManager, channel.Writer, handle, new UdpClientOption() { remoteEp = ep }, logger);
            if (connections.TryAdd(handle, client))
            {
                client.Start();
                return handle;
            }
            return null;
        }

        public async Task<object> SendAsync(long handle, byte[] data, int offset, int count, long? clientHandle = null)
        {
            if (connections.TryGetValue(handle, out ISaeaConnection s))
            {
                // One send may yield several send handles. WaitSend returns a bool[] with one flag
                // per handle, false on failure or for an unknown handle, or an empty array when
                // Send returns null.
                var shs = s.Send(clientHandle, data, offset, count);
                var r = await this.sendDispatcher.WaitSend(shs);

                return r;
            }
            else { throw new Exception("Not found connection"); }
        }

        public async Task Shutdown(long handle)
        {
            if (connections.TryRemove(handle, out ISaeaConnection conn))
            {
                conn.Stop();

                if (dataChannels.TryRemove(handle, out Channel<ISocketData> channel))
                {
                    // Completing the writer makes ReadAsync throw ChannelClosedException once the
                    // queue is empty, which ends the drain loop below.
                    if (channel.Writer.TryComplete())
                    {
                        while (true)
                        {
                            try
                            {
                                var data = await channel.Reader.ReadAsync();
                                // RunReadData still reads the same channel, so each remaining item
                                // is either passed to OnRecv or disposed here, never both;
                                // disposing returns its pooled buffer.
                                data.Dispose();
                            }
                            catch (ChannelClosedException)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void SetSocketOption(long handle, Action<System.Net.Sockets.Socket> action)
        {
            // Unknown handles are ignored without error.
            if (connections.TryGetValue(handle, out var conn))
            {
                conn.SetSocketOption(action);
            }
        }

        private Channel<ISocketData> CreateChannel(long handle, Action<ISocketData> OnRecv)
        {
            // The channel is unbounded, so a connection writing received data never waits for
            // OnRecv to keep up.
            var channel = Channel.CreateUnbounded<ISocketData>();
            dataChannels[handle] = channel;

            // The loop's task is discarded, so any exception it ends with is not seen here.
            _ = RunReadData(channel.Reader, OnRecv);
            return channel;
        }

        async Task RunReadData(ChannelReader<ISocketData> reader, Action<ISocketData> OnRecv)
        {
            // OnRecv handles one item at a time per channel. An exception from OnRecv,
            // cancellation of cts, or channel completion ends the loop, after which no further
            // data is delivered for that handle.
            while (!cts.IsCancellationRequested)
            {
                var data = await reader.ReadAsync(cts.Token);

                OnRecv(data);
            }
        }
    }
}
