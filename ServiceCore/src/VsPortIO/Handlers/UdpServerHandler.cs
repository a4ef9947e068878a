/*
 * Bridges one virtual port to a UDP socket run by SAEAManager. OnChannelStarted resolves the
 * remote host, creates the UDP server and keeps its handle in serverHandle. OnExecNext then uses
 * that handle to send the port's bytes, and OnChannelStopped uses it to shut the socket down.
 * Datagrams arriving on the socket enter the channel through WriteToChannel and are wrapped by
 * PreparePrevContext. Socket state changes are reported as the port's network status.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Common.Abstractions;
using Common.Models;
using Common.Sync;
using ServiceCore.DataStoreage;
using ServiceCore.Socket.SocketAsyncEventArgsManager;

namespace ServiceCore.VsPortIO.Handlers
{
    /// <summary>
    /// Bridges one virtual port to UDP: datagrams received on the bound port go to the port, and
    /// serial data is sent to the remote host and port.
    /// </summary>
    class UdpServerHandler : BaseRecvChannelHandler<ISocketData>
    {
        private readonly ChannelParamsModel param;
        private readonly SAEAManager saeaManager;
        private readonly IoChannelStatusManager ioChannelStatusManager;

        /// <summary>
        /// Null until OnChannelStarted succeeds. OnExecNext needs it set, because .Value on null
        /// throws InvalidOperationException.
        /// </summary>
        private long? serverHandle;

        public UdpServerHandler(
            ChannelParamsModel param,
            ISimpleLogger logger,
            SAEAManager saeaManager,
            HandlerContextPool hcPool,
            IoChannelStatusManager ioChannelStatusManager) : base(logger, hcPool)
        {
            this.param = param ?? throw new ArgumentNullException(nameof(param));
            this.saeaManager = saeaManager ?? throw new ArgumentNullException(nameof(saeaManager));
            this.ioChannelStatusManager = ioChannelStatusManager ?? throw new ArgumentNullException(nameof(ioChannelStatusManager));
        }

        protected override Task OnExecPrev(PrevHandlerContext context)
        {
            return Task.CompletedTask;
        }

        protected override async Task OnExecNext(NextHandlerContext context)
        {
            // Sends the whole VsPortData buffer, from offset 0 to its length. The clientHandle in
            // the context is not read here.
            await this.saeaManager.SendAsync(this.serverHandle.Value, context.VsPortData, 0, context.VsPortData.Length, null);
        }

        protected override Task OnChannelStarted(StartContext context)
        {
            var ip = Dns.GetHostAddresses(this.param.RemoteHost).First();
            var option = new SAEAManager.UdpServerOption()
            {
                bindEp = new IPEndPoint(ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, this.param.BindPort),
                remoteEp = new IPEndPoint(ip, this.param.RemotePort)
            };

            var serverHandle = this.saeaManager.CreateUdpServer(option,
                  (ISocketData sd) =>
                  {
                      base.WriteToChannel(sd);
                  },
                  (UdpServerStatusChanged e) =>
                  {
                      // Start maps to Listening and every other status to Disconnected, keyed by
                      // the port name from the start parameters.
                      this.ioChannelStatusManager.SetNetStatus(context.StartParams.ComPort, e.Status == UdpServerStatusChanged.UdpServerStatus.Start ? IoChannelStatus.Listening : IoChannelStatus.Disconnected);
                  });

            // A null handle means no socket was made. Throwing here leaves serverHandle null, so
            // OnChannelStopped skips Shutdown.
            if (serverHandle == null)
            {
                throw new Exception("Create udp server failed!");
            }

            this.serverHandle = serverHandle;
            return Task.CompletedTask;
        }

        protected override async Task OnChannelStopped()
        {
            if (null != this.serverHandle)
            {
                await this.saeaManager.Shutdown(this.serverHandle.Value);
            }
        }

        protected override void PreparePrevContext(PrevHandlerContext c, ISocketData data)
        {
            // VirtualPortHandler.OnExecPrev reads the datagram back through
            // SocketData.Value.Memory.
            c.SocketData = Arc<ISocketData>.CreateNew(data);
        }
    }
}
