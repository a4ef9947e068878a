using Common.Abstractions;
using Common.Configurations;
using Common.Events;
using Common.Rpc.Grpc.Event;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Prism.Events;
using System;
using System.Threading;
using System.Threading.Tasks;
using UICore.Events;
using UICore.Utils;

namespace UICore.Rpc
{
    /// <summary>
    /// The client's gRPC connection to the service at the "rpcport" address. From construction a
    /// background loop pings the service; while it answers, the service's event stream is open
    /// and every event is published again as ServiceEvent. Connection changes are published as
    /// ServiceStatusChangeEvent (RpcClient, 1 connected / 0 not). Grpc.Core reconnects the
    /// channel itself, so a restarted service is picked up by the next ping.
    /// </summary>
    public class RpcClientManager : IDisposable
    {
        private const string LOG_GROUP = nameof(RpcClientManager);
        private const int PING_INTERVAL = 5000;
        private static readonly TimeSpan PING_TIMEOUT = TimeSpan.FromSeconds(3);

        private readonly ISimpleLogger logger;
        private readonly ServiceEvent serviceEvent;
        private readonly ServiceStatusChangeEvent statusChangeEvent;
        private readonly Channel channel;
        private readonly RpcCommandClient commandClient;
        private readonly RpcLanDeviceClient lanDeviceClient;
        private readonly RpcCloudDeviceClient cloudDeviceClient;
        private readonly RpcUserClient userClient;
        private readonly CancellationTokenSource cts = new CancellationTokenSource();
        private CancellationTokenSource pingDelayCts = new CancellationTokenSource();
        private volatile bool available;
        private volatile bool eventRegisted;
        private Task relay = Task.CompletedTask;

        public RpcClientManager(ISimpleLogger logger, IEventAggregator eventAggregator, ConfigHelper configHelper)
        {
            if (eventAggregator is null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }
            if (configHelper is null)
            {
                throw new ArgumentNullException(nameof(configHelper));
            }

            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            serviceEvent = eventAggregator.GetEvent<ServiceEvent>();
            statusChangeEvent = eventAggregator.GetEvent<ServiceStatusChangeEvent>();
            // Read on the pool, so that no UI synchronization context is waited on here.
            var config = Task.Run(() => configHelper.GetJsonFileConfigAsync<RpcPortConfig>("rpcport")).GetAwaiter().GetResult() ?? new RpcPortConfig();
            channel = new Channel(config.Host, config.Port, ChannelCredentials.Insecure);
            var callInvoker = channel.CreateCallInvoker();
            commandClient = new RpcCommandClient(callInvoker);
            lanDeviceClient = new RpcLanDeviceClient(callInvoker);
            cloudDeviceClient = new RpcCloudDeviceClient(callInvoker);
            userClient = new RpcUserClient(callInvoker);
            _ = Task.Run(PingLoop);
        }

        /// <summary>
        /// The last ping was answered.
        /// </summary>
        public bool Available => available;

        /// <summary>
        /// The service has registered this client's event stream.
        /// </summary>
        public bool EventRegisted => eventRegisted;

        /// <summary>
        /// Ends the wait between two pings, so the next ping goes out now.
        /// </summary>
        public void SkipCurrentPingLoop() => pingDelayCts.Cancel();

        public RpcCommandClient GetClient() => commandClient;

        public RpcLanDeviceClient GetLanDeviceCommandClient() => lanDeviceClient;

        public RpcCloudDeviceClient GetCloudDeviceCommandClient() => cloudDeviceClient;

        public RpcUserClient GetUserCommandClient() => userClient;

        private async Task PingLoop()
        {
            var status = new Common.Rpc.Grpc.Status.ServiceStatus.ServiceStatusClient(channel);
            while (!cts.IsCancellationRequested)
            {
                bool answered;
                try
                {
                    await status.PingAsync(new Empty(), deadline: DateTime.UtcNow.Add(PING_TIMEOUT), cancellationToken: cts.Token);
                    answered = true;
                }
                catch (Exception ex)
                {
                    logger.Verbose($"ping failed: {ex.Message}", LOG_GROUP);
                    answered = false;
                }

                SetAvailable(answered);
                if (answered && relay.IsCompleted)
                {
                    relay = Task.Run(RelayEvents);
                }

                using var delay = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, pingDelayCts.Token);
                try
                {
                    await Task.Delay(PING_INTERVAL, delay.Token);
                }
                catch (OperationCanceledException)
                {
                    if (pingDelayCts.IsCancellationRequested)
                    {
                        pingDelayCts = new CancellationTokenSource();
                    }
                }
            }
        }

        /// <summary>
        /// Publishes each event of the stream until it ends; then the next answered ping opens a
        /// new one. The service sends the response headers once it has registered the stream.
        /// </summary>
        private async Task RelayEvents()
        {
            try
            {
                using var call = new EventStream.EventStreamClient(channel).Subscribe(new Empty(), cancellationToken: cts.Token);
                await call.ResponseHeadersAsync;
                eventRegisted = true;
                logger.Information("event stream opened", LOG_GROUP);
                while (await call.ResponseStream.MoveNext(cts.Token))
                {
                    var e = call.ResponseStream.Current;
                    serviceEvent.Publish(new ServiceEventArgs(e.EventType, e.OriginalData));
                }
                logger.Information("event stream ended", LOG_GROUP);
            }
            catch (Exception ex)
            {
                logger.Warning("event stream broken", LOG_GROUP, ex);
            }
            finally
            {
                eventRegisted = false;
            }
        }

        private void SetAvailable(bool value)
        {
            if (available != value)
            {
                available = value;
                statusChangeEvent.Publish(new ServiceStatusChangeEventArgs(StatusType.RpcClient, value ? 1 : 0));
            }
        }

        public void Dispose()
        {
            cts.Cancel();
            channel.ShutdownAsync().Wait();
        }
    }
}
