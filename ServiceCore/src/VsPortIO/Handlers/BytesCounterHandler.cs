/*
 * Counts the bytes that pass through a virtual port channel in each direction and publishes a copy
 * of each chunk as a monitoring event. OnStarted stores the port name, which OnExecNext and
 * OnExecPrev then use both as the key for BytesCounterManager totals and as the event's PortName,
 * so it has to run before either of them. Virtual-port data is counted as serial traffic and
 * tagged direction 0. Socket data is counted as network traffic and tagged direction 1.
 */
using System;
using System.Threading.Tasks;
using Common.Events;
using Common.Rpc.Grpc.Event;
using Common.Utils;
using Prism.Events;
using ServiceCore.DataStoreage;

namespace ServiceCore.VsPortIO.Handlers
{
    class BytesCounterHandler : BaseHandler
    {
        private string comPort;
        private readonly BytesCounterManager bytesCounterManager;
        private readonly ServiceEvent serviceEvent;

        public BytesCounterHandler(Common.Abstractions.ISimpleLogger logger, HandlerContextPool hcPool, BytesCounterManager bytesCounterManager, IEventAggregator eventAggregator) : base(logger, hcPool)
        {
            this.bytesCounterManager = bytesCounterManager ?? throw new ArgumentNullException(nameof(bytesCounterManager));
            this.serviceEvent = eventAggregator?.GetEvent<ServiceEvent>() ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        protected override Task OnStarted(StartContext context)
        {
            // Every later count and event in this handler uses this port name, so it must be set
            // before any data passes through.
            this.comPort = context.StartParams.ComPort;
            this.bytesCounterManager.AddSerialReceived(this.comPort, 0);
            this.bytesCounterManager.AddSerialReceived(this.comPort, 0);
            return Task.CompletedTask;
        }

        protected override Task OnStopped()
        {
            return Task.CompletedTask;
        }

        protected override Task OnExecNext(NextHandlerContext data)
        {
            // The count is the whole VsPortData array length; a 12-byte write adds 12 to the
            // port's serial total.
            this.bytesCounterManager.AddSerialReceived(this.comPort, data.VsPortData.Length);

            // The timestamp is wall-clock Unix milliseconds, and ByteString.CopyFrom copies the
            // bytes, so the event does not share the channel's array.
            this.serviceEvent.Publish(new ServiceEventArgs(3, new MonitoringOriginalData()
            {
                PortName = this.comPort,
                Direction = 0,
                Time = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                Bytes = Google.Protobuf.ByteString.CopyFrom(data.VsPortData)
            }));

            return Task.CompletedTask;
        }

        protected override Task OnExecPrev(PrevHandlerContext context)
        {
            // The clone is disposed when the method returns, which is after its bytes have been
            // counted and copied into the event.
            using var arc = context.SocketData.Clone();
            this.bytesCounterManager.AddNetReceived(this.comPort, arc.Value.Memory.Length);

            this.serviceEvent.Publish(new ServiceEventArgs(3, new MonitoringOriginalData()
            {
                PortName = this.comPort,
                Direction = 1,
                Time = DateTimeOffset.Now.ToUnixTimeMilliseconds(),
                Bytes = Google.Protobuf.ByteString.CopyFrom(arc.Value.Memory.Span)
            }));

            return Task.CompletedTask;
        }
    }
}
