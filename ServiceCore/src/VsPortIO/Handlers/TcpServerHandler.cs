/*
 * Bridges a virtual port to a TCP server made through SAEAManager on BindPort. Data from the
 * server is handed to the base receive channel, and serial data going down the chain is sent with
 * no client handle. Status changes update ioChannelStatusManager, keyed by the port's ComPort.
 * Keep-alive comes from the port's own setting or, when that defers, from the global params. A
 * change of the effective value is reapplied to the live server. Stopping the channel shuts the
 * server down.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Common.Abstractions;
using Common.Models;
using Common.Rpc.Grpc.Device;
using Common.Sync;
using ServiceCore.DataStoreage;
using ServiceCore.Socket.SocketAsyncEventArgsManager;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using TcpServerStatus = ServiceCore.Socket.SocketAsyncEventArgsManager.TcpServerStatusChanged.TcpServerStatus;

namespace ServiceCore.VsPortIO.Handlers
{
    /// <summary>
    /// Bridges one virtual port to a TCP listener: serial data goes to every connected client,
    /// and what any client sends goes to the port.
    /// </summary>
    class TcpServerHandler : BaseRecvChannelHandler<ISocketData>
    {
        private readonly ChannelParamsModel param;
        private ChannelParams globalChannelParams;
        private readonly SAEAManager saeaManager;
        private readonly IoChannelStatusManager ioChannelStatusManager;

        private long? serverHandle;

        public TcpServerHandler(
            ChannelParamsModel param,
            ChannelParams globalChannelParams,
            ISimpleLogger logger,
            SAEAManager saeaManager,
            HandlerContextPool hcPool,
            IoChannelStatusManager ioChannelStatusManager) : base(logger, hcPool)
        {
            this.param = param ?? throw new ArgumentNullException(nameof(param));
            // Cloned so later changes to the caller's object do not reach this handler. Clone runs
            // before the null check, so a null argument fails on Clone.
            this.globalChannelParams = (globalChannelParams.Clone() as ChannelParams) ?? throw new ArgumentNullException(nameof(globalChannelParams));
            this.saeaManager = saeaManager ?? throw new ArgumentNullException(nameof(saeaManager));
            this.ioChannelStatusManager = ioChannelStatusManager ?? throw new ArgumentNullException(nameof(ioChannelStatusManager));
        }

        protected override Task OnExecPrev(PrevHandlerContext context)
        {
            // Nothing is done on the way up; BaseHandler passes the context on.
            return Task.CompletedTask;
        }

        protected override async Task OnExecNext(NextHandlerContext context)
        {
            // Sends the whole array. serverHandle is set only by OnChannelStarted, so .Value
            // throws before a successful start.
            await this.saeaManager.SendAsync(this.serverHandle.Value, context.VsPortData, 0, context.VsPortData.Length, null);
        }

        protected override Task OnChannelStarted(StartContext context)
        {
            // IPAddress.Any listens on IPv4 interfaces only. The keep-alive numbers match the ones
            // reapplied in OnChangeGlobalChannelParams.
            var option = new SAEAManager.TcpServerOption()
            {
                bindEp = new IPEndPoint(IPAddress.Any, this.param.BindPort),
                backlog = 100,
                KeepAlive = GetKeepAlive(),
                KeepAliveTime = 7200,
                KeepAliveInterval = 75
            };

            var serverHandle = this.saeaManager.CreateTCPServer(option,
                  (ISocketData sd) =>
                  {
                      // Each item from the server goes to the base class's receive channel.
                      base.WriteToChannel(sd);
                  },
                  (TcpServerStatusChanged e) =>
                  {
                      if (e.Status == TcpServerStatus.Accepted)
                      {
                          // The client count is updated only on Accepted events.
                          this.ioChannelStatusManager.SetConnectedClientCount(context.StartParams.ComPort, e.ClientCount);
                      }
                      // Every status except Stop, including Accepted, is shown as Listening.
                      this.ioChannelStatusManager.SetNetStatus(context.StartParams.ComPort, e.Status == TcpServerStatus.Stop ? IoChannelStatus.Disconnected : IoChannelStatus.Listening);
                  });

            // On a null handle the throw fails the start; serverHandle stays null, so
            // OnChannelStopped skips Shutdown.
            if (serverHandle == null)
            {
                throw new Exception("Create tcp server failed!");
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

        protected override void OnChangeGlobalChannelParams(ChannelParams globalParams)
        {
            bool oldKeepAlive = GetKeepAlive();
            this.globalChannelParams = (globalParams.Clone() as ChannelParams);
            var newKeepAlive = GetKeepAlive();

            // Example: with a port setting other than Enable or Disable, a global change from true
            // to false is reapplied. With Enable, the effective value does not change, so nothing
            // happens.
            if (oldKeepAlive != newKeepAlive && this.serverHandle.HasValue)
            {
                this.saeaManager.SetSocketOption(this.serverHandle.Value, s => SocketHelper.SetKeepAlive(s, newKeepAlive, 7200, 75));
            }
        }

        protected override void PreparePrevContext(PrevHandlerContext c, ISocketData data)
        {
            // Each received item gets a new Arc in its context.
            c.SocketData = Arc<ISocketData>.CreateNew(data);
        }

        private bool GetKeepAlive()
        {
            // Enable and Disable override the global setting; any other value follows
            // globalChannelParams.KeepAlive.
            return this.param.KeepAlive switch
            {
                KeepAliveType.Disable => false,
                KeepAliveType.Enable => true,
                _ => this.globalChannelParams.KeepAlive
            };
        }
    }
}
