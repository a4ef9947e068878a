/*
 * Connects a virtual port channel to a remote TCP endpoint through SAEAManager. OnChannelStarted
 * resolves the host and creates a reconnecting client. Received data from that client is written
 * into the channel, and its status changes update IoChannelStatusManager. Start then subscribes to
 * baud-rate sync events for its port. OnExecNext sends virtual-port bytes to the client, and
 * OnChannelStopped unsubscribes and shuts the client down. Keep-alive comes from the channel
 * parameters or, when they defer, from a private copy of the global parameters.
 * OnChangeGlobalChannelParams replaces that copy and applies a changed effective value to the live
 * socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Common.Abstractions;
using Common.Models;
using Common.Rpc.Grpc.Device;
using Common.Sync;
using ServiceCore.DataStoreage;
using ServiceCore.Events;
using ServiceCore.Socket.SocketAsyncEventArgsManager;
using ServiceCore.Socket.SocketAsyncEventArgsManager.Internal;
using ServiceCore.Utils;
using TcpClientStatus = ServiceCore.Socket.SocketAsyncEventArgsManager.TcpClientStatusChanged.TcpClientStatus;

namespace ServiceCore.VsPortIO.Handlers
{
    class TcpClientHandler : BaseRecvChannelHandler<ISocketData>
    {
        private readonly ChannelParamsModel param;
        private ChannelParams globalChannelParams;
        private readonly SAEAManager saeaManager;
        private readonly IoChannelStatusManager ioChannelStatusManager;

        /// <summary>
        /// This stays null until OnChannelStarted creates the client, and OnExecNext and
        /// OnSyncBaudRate read .Value, so both depend on a successful start.
        /// </summary>
        private long? serverHandle;
        private string comPort;

        private SyncBaudRateEvent syncBaudRateEvent;

        public TcpClientHandler(
            ChannelParamsModel param,
            ChannelParams globalChannelParams,
            ISimpleLogger logger,
            SAEAManager saeaManager,
            HandlerContextPool hcPool,
            IoChannelStatusManager ioChannelStatusManager,
            Prism.Events.IEventAggregator eventAggregator) : base(logger, hcPool)
        {
            this.param = param ?? throw new ArgumentNullException(nameof(param));
            // A copy is kept so that only OnChangeGlobalChannelParams changes the global settings
            // this handler sees.
            this.globalChannelParams = (globalChannelParams.Clone() as ChannelParams) ?? throw new ArgumentNullException(nameof(globalChannelParams));
            this.saeaManager = saeaManager ?? throw new ArgumentNullException(nameof(saeaManager));
            this.ioChannelStatusManager = ioChannelStatusManager ?? throw new ArgumentNullException(nameof(ioChannelStatusManager));
            this.syncBaudRateEvent = eventAggregator?.GetEvent<SyncBaudRateEvent>() ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        protected override Task OnExecPrev(PrevHandlerContext context)
        {
            return Task.CompletedTask;
        }

        protected override async Task OnExecNext(NextHandlerContext context)
        {
            await this.saeaManager.SendAsync(this.serverHandle.Value, context.VsPortData, 0, context.VsPortData.Length, null);
        }

        protected override Task OnChannelStarted(StartContext context)
        {
            this.ioChannelStatusManager.SetNetStatus(context.StartParams.ComPort, IoChannelStatus.Connecting);

            // Only the first resolved address is used, and First throws if resolution returns
            // none, which fails the start.
            var ip = Dns.GetHostAddresses(this.param.RemoteHost).First();
            var option = new SAEAManager.TcpClientOption()
            {
                remoteEp = new IPEndPoint(ip, this.param.RemotePort),
                reConnect = true,
                KeepAlive = GetKeepAlive(),
                KeepAliveTime = 7200,
                KeepAliveInterval = 75
            };

            var serverHandle = this.saeaManager.CreateTCPClient(option,
                  (ISocketData sd) =>
                  {
                      base.WriteToChannel(sd);
                  },
                  (TcpClientStatusChanged e) =>
                  {
                      this.SetIoStatus(context.StartParams.ComPort, e.Status);
                  });

            // The status is reset to DisConnected before throwing, so a failed start does not
            // leave the port shown as Connecting.
            if (serverHandle == null)
            {
                this.ioChannelStatusManager.SetNetStatus(context.StartParams.ComPort, IoChannelStatus.DisConnected);
                throw new Exception("Create tcp client failed!");
            }

            this.serverHandle = serverHandle;
            this.comPort = context.StartParams.ComPort;

            // Subscribing after the handle is stored ensures a baud-rate event always finds a
            // client to send to.
            this.syncBaudRateEvent.Subscribe(this.OnSyncBaudRate, Prism.Events.ThreadOption.BackgroundThread, false, e => e.PortName == this.comPort);

            return Task.CompletedTask;
        }

        protected override async Task OnChannelStopped()
        {
            // Stop does nothing unless start created a client.
            if (null != this.serverHandle)
            {
                this.syncBaudRateEvent.Unsubscribe(this.OnSyncBaudRate);
                await this.saeaManager.Shutdown(this.serverHandle.Value);
            }
        }

        protected override void OnChangeGlobalChannelParams(ChannelParams globalParams)
        {
            bool oldKeepAlive = GetKeepAlive();
            this.globalChannelParams = (globalParams.Clone() as ChannelParams);
            var newKeepAlive = GetKeepAlive();

            // Example: with param.KeepAlive set to UseGlobal and the global value going from false
            // to true, old is false and new is true, so the live socket is switched on. With
            // Enable or Disable, the result never depends on the global value, so nothing is
            // changed.
            if (oldKeepAlive != newKeepAlive)
            {
                if (this.serverHandle.HasValue)
                {
                    this.saeaManager.SetSocketOption(this.serverHandle.Value, s =>
                    {
                        this.logger.Verbose($"set keep_alive {newKeepAlive}", this.log_group);

                        SocketHelper.SetKeepAlive(s, newKeepAlive, 7200, 75);
                    });
                }
            }
        }

        protected override void PreparePrevContext(PrevHandlerContext c, ISocketData data)
        {
            c.SocketData = Arc<ISocketData>.CreateNew(data);
        }

        private void SetIoStatus(string vsPort, TcpClientStatus status)
        {
            // ReConnecting is shown as Connecting, and any status not listed is shown as
            // DisConnected.
            this.ioChannelStatusManager.SetNetStatus(vsPort, status switch
            {
                TcpClientStatus.DisConnected => IoChannelStatus.DisConnected,
                TcpClientStatus.Connected => IoChannelStatus.Connected,
                TcpClientStatus.Connecting => IoChannelStatus.Connecting,
                TcpClientStatus.ReConnecting => IoChannelStatus.Connecting,
                _ => IoChannelStatus.DisConnected
            });
        }

        private bool GetKeepAlive()
        {
            switch (this.param.KeepAlive)
            {
                case KeepAliveType.Disable:
                    return false;
                case KeepAliveType.Enable:
                    return true;
                case KeepAliveType.UseGlobal:
                    return this.globalChannelParams.KeepAlive;
                // Any value not listed falls back to the global setting, the same as UseGlobal.
                default:
                    return this.globalChannelParams.KeepAlive;
            }
        }

        private void OnSyncBaudRate(SyncBaudRateEventArgs e)
        {
            // RFC2217Helper fills the 8-byte buffer with a frame carrying the new serial settings.
            // The send is waited on synchronously on Prism's background thread.
            byte[] buf = new byte[8];
            RFC2217Helper.GetFrame(buf.AsSpan(), e.BaudRate, e.Parity, e.WordLength, e.StopBits);
            this.saeaManager.SendAsync(this.serverHandle.Value, buf, 0, buf.Length, null).GetAwaiter().GetResult();
        }
    }
}
