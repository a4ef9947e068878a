/*
 * Streams service events to gRPC subscribers. Each Subscribe call registers a handler on the Prism
 * ServiceEvent that feeds an unbounded channel, and the call drains that channel to its client
 * until the call is cancelled. StatusService answers Ping with an empty message.
 */
using Common.Events;
using Common.Rpc.Grpc.Event;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Prism.Events;
using System.Threading.Tasks;

namespace ServiceCore.Rpc
{
    /// <summary>
    /// Relays every service event to each connected client until it goes away; the client's
    /// connection loop pings the status service.
    /// </summary>
    internal class EventStreamService : EventStream.EventStreamBase
    {
        private readonly ServiceEvent serviceEvent;

        public EventStreamService(IEventAggregator eventAggregator)
        {
            this.serviceEvent = eventAggregator.GetEvent<ServiceEvent>();
        }

        public override async Task Subscribe(Empty request, IServerStreamWriter<ServiceEventData> responseStream, ServerCallContext context)
        {
            var channel = System.Threading.Channels.Channel.CreateUnbounded<ServiceEventArgs>();
            // The publisher thread only queues the event, and TryWrite on an unbounded channel
            // does not wait, so a slow client never holds up the publisher.
            void OnEvent(ServiceEventArgs e) => channel.Writer.TryWrite(e);
            // keepSubscriberReferenceAlive is true so that Prism holds the local handler strongly;
            // a weak reference to it could be collected while the stream is still open.
            serviceEvent.Subscribe(OnEvent, ThreadOption.PublisherThread, true);
            try
            {
                // Tells the client that its stream is registered (RpcClientManager.EventRegisted).
                await context.WriteResponseHeadersAsync(new Metadata());
                // When the call is cancelled, this loop ends with OperationCanceledException,
                // which is the normal end of a subscription and is swallowed below.
                await foreach (var e in channel.Reader.ReadAllAsync(context.CancellationToken))
                {
                    await responseStream.WriteAsync(new ServiceEventData { EventType = e.EventType, OriginalData = e.OriginalData });
                }
            }
            catch (System.OperationCanceledException)
            {
            }
            finally
            {
                // Unsubscribing in finally stops events from being queued for a stream that has
                // ended.
                serviceEvent.Unsubscribe(OnEvent);
            }
        }
    }

    internal class StatusService : Common.Rpc.Grpc.Status.ServiceStatus.ServiceStatusBase
    {
        public override Task<Empty> Ping(Empty request, ServerCallContext context) => Task.FromResult(new Empty());
    }
}
