/*
 * Heads a port's channel and drives the virtual serial port, making every call to it through the
 * dispatcher. OnChannelStarted creates the port and hooks its callbacks. Received characters enter
 * the channel with no client handle, and open or close changes update the serial status and linked
 * software. Baud rate and line-control changes rewrite the serial parameter text and may publish a
 * sync event. OnExecPrev writes data coming back up the chain to the port, and OnChannelStopped
 * disposes it.
 */
using Common.Abstractions;
using Common.Models;
using Common.Rpc.Grpc.Device;
using Prism.Events;
using ServiceCore.Abstractions;
using ServiceCore.DataStoreage;
using ServiceCore.Events;
using System;
using System.IO.Ports;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO.Handlers
{
    /// <summary>
    /// The head of a port's channel: makes the virtual port on the dispatcher, sends what the
    /// port reads down the chain, writes what comes back to the port, and reports the port's
    /// state.
    /// </summary>
    internal class VirtualPortHandler : BaseNextChannelHandler<byte[]>
    {
        private readonly VsPortCreator vsPortCreator;
        private readonly VsPortParams vsPortParams;
        private readonly IoChannelStatusManager ioChannelStatusManager;
        private readonly IDispatcher dispatcher;
        private readonly SyncBaudRateEvent syncBaudRateEvent;
        private ChannelParams globalChannelParams;
        private VirtualSerialPort port;
        private int baudRate;
        /// <summary>
        /// Holds 8N1 until the port reports its line control, and baudRate stays 0 until the first
        /// baud event. A line-control event alone therefore shows 0,None,8,One.
        /// </summary>
        private (StopBits stopBits, Parity parity, int wordLength) lineControl = (StopBits.One, Parity.None, 8);

        public VirtualPortHandler(VsPortCreator vsPortCreator, VsPortParams vsPortParams, ChannelParams globalChannelParams, ISimpleLogger logger, IEventAggregator eventAggregator, HandlerContextPool hcPool, IoChannelStatusManager ioChannelStatusManager, IDispatcher dispatcher)
            : base(logger, hcPool)
        {
            this.vsPortCreator = vsPortCreator ?? throw new ArgumentNullException(nameof(vsPortCreator));
            this.vsPortParams = vsPortParams;
            this.globalChannelParams = globalChannelParams ?? throw new ArgumentNullException(nameof(globalChannelParams));
            this.ioChannelStatusManager = ioChannelStatusManager ?? throw new ArgumentNullException(nameof(ioChannelStatusManager));
            this.dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
            this.syncBaudRateEvent = eventAggregator?.GetEvent<SyncBaudRateEvent>() ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        public string ComPort => vsPortCreator.VsPortName;

        /// <summary>
        /// The per-port value wins when vsPortParams and its SyncBaudRate are both set. Otherwise
        /// the latest global setting applies, including one replaced by
        /// OnChangeGlobalChannelParams.
        /// </summary>
        private bool SyncBaudRate => vsPortParams?.SyncBaudRate ?? globalChannelParams.SyncBaudRate;

        protected override async Task OnChannelStarted(StartContext context)
        {
            port = await dispatcher.Invoke(() => vsPortCreator.Create());
            // Null is the client handle, which PrepareNextContext stores in clientHandle beside
            // the bytes in VsPortData.
            port.SetOnRxCharEventHandler(data => WriteToChannel(data, null));
            port.SetOnOpenCloseEventHandler((opened, linkedSoftware) =>
            {
                ioChannelStatusManager.SetSerialStatus(ComPort, opened ? SerialStatus.Running : SerialStatus.Stop);
                // On close the linked program is reset to an empty string.
                ioChannelStatusManager.SetLinkedSoftware(ComPort, opened ? linkedSoftware : string.Empty);
            });
            port.SetOnBaudRateEventHandler(baudRate =>
            {
                this.baudRate = baudRate;
                OnSerialParamsChanged();
            });
            port.SetOnLineControlEventHandler(lineControl =>
            {
                this.lineControl = lineControl;
                OnSerialParamsChanged();
            });
            // The port exists now but is reported as stopped; the open handler moves it to
            // Running.
            ioChannelStatusManager.SetSerialStatus(ComPort, SerialStatus.Stop);
        }

        protected override async Task OnChannelStopped()
        {
            if (port != null)
            {
                var p = port;
                // The field is cleared before disposal. OnExecPrev and OnChangeGlobalChannelParams
                // copy port into a local first, so they then see null and skip the port.
                port = null;
                await dispatcher.InvokeAsync(p.Dispose);
            }
            ioChannelStatusManager.SetSerialStatus(ComPort, SerialStatus.Stop);
        }

        protected override Task OnExecNext(NextHandlerContext context) => Task.CompletedTask;

        protected override Task OnExecPrev(PrevHandlerContext context)
        {
            // The bytes are copied on the calling thread before the write is queued on the
            // dispatcher. With no port, the data is dropped.
            var data = context.SocketData.Value.Memory.ToArray();
            var p = port;
            return p == null ? Task.CompletedTask : dispatcher.InvokeAsync(() => p.WriteData(data));
        }

        protected override void PrepareNextContext(NextHandlerContext context, (byte[], long?) data)
        {
            context.VsPortData = data.Item1;
            context.clientHandle = data.Item2;
        }

        protected override void OnChangeGlobalChannelParams(ChannelParams globalParams)
        {
            globalChannelParams = globalParams;
            var p = port;
            if (p != null)
            {
                // The simulated baud rate comes from the port's own setting when given, else from
                // the global one. Package time and length always come from the global parameters.
                dispatcher.Invoke(() => p.ChangeVsPortParams(vsPortParams?.SimBaudRate ?? globalParams.SimBaudRate, globalParams.PackageTime, globalParams.PackageLength));
            }
        }

        private void OnSerialParamsChanged()
        {
            // Enums print their names here: 9600 baud with Even parity, 8 bits and one stop bit
            // gives 9600,Even,8,One.
            ioChannelStatusManager.SetSerialParams(ComPort, $"{baudRate},{lineControl.parity},{lineControl.wordLength},{lineControl.stopBits}");
            if (SyncBaudRate)
            {
                syncBaudRateEvent.Publish(new SyncBaudRateEventArgs(ComPort, baudRate, lineControl.parity, lineControl.wordLength, lineControl.stopBits));
            }
        }
    }
}
