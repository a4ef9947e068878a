/*
 * Bridges a virtual port channel to a device over MQTT, and picks topics, directions and commands
 * from the channel's RemoteType. Bytes written to the virtual port go out through
 * deviceManager.Publish. MQTT payloads come back through OnReceived, are trimmed, and are written
 * into the channel, where PreparePrevContext wraps them for the previous direction.
 * OnChannelStarted subscribes the topics. For SerialDevice it also switches the device's mode,
 * starts a renewal loop and listens for baud-rate sync events. OnChannelStopped undoes the steps
 * for the same RemoteType, using the same topic key strings, so the start and stop branches must
 * be kept in step.
 */
using Autofac;
using Common;
using Common.Abstractions;
using Common.Events;
using Common.Exceptions;
using Common.Models.APIResult;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Common.Sync;
using Common.Utils;
using Common.VirtualPort;
using Prism.Events;
using ServiceCore.DataStoreage;
using ServiceCore.Events;
using ServiceCore.Mqtt;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO.Handlers
{
    class MqttClientHandler : BaseRecvChannelHandler<MqttData>
    {
        /// <summary>
        /// Passed with each renewal request, while the loop itself renews once 300 seconds have
        /// passed since the last successful renewal.
        /// </summary>
        const int RENEWAL_PERIOD = 600;

        private readonly ChannelParamsModel param;
        private readonly IoChannelStatusManager ioChannelStatusManager;
        private readonly IDeviceManager deviceManager;
        private readonly IMqttManager mqttManager;
        /// <summary>
        /// Used unchanged in topic keys and data publishes, but sent as serialPortIndex + 1 in the
        /// change-mode, exit, renewal and serial-command requests, so index 0 is sent as 1.
        /// </summary>
        private readonly int serialPortIndex;

        /// <summary>
        /// Both are created only in the SerialDevice start branch. cts is cancelled on stop, or by
        /// the renewal loop itself once its retries run out.
        /// </summary>
        private Task renewalTimer;
        private CancellationTokenSource cts;
        private SyncBaudRateEvent syncBaudRateEvent;
        private readonly ServiceEvent serviceEvent;

        /// <summary>
        /// The loop keeps trying while renewalRetry is at most this value, so 11 consecutive
        /// failures are allowed before it gives up.
        /// </summary>
        const int REVENAL_NUM = 10;
        private string comPort;

        public MqttClientHandler(
            ChannelParamsModel param,
            ISimpleLogger logger,
            HandlerContextPool hcPool,
            IoChannelStatusManager ioChannelStatusManager,
            IDeviceManager deviceManager,
            IMqttManager mqttManager,
            IEventAggregator eventAggregator,
            int serialPortIndex
            ) : base(logger, hcPool)
        {
            this.param = param ?? throw new ArgumentNullException(nameof(param));
            this.ioChannelStatusManager = ioChannelStatusManager ?? throw new ArgumentNullException(nameof(ioChannelStatusManager));
            this.deviceManager = deviceManager ?? throw new ArgumentNullException(nameof(deviceManager));
            this.mqttManager = mqttManager ?? throw new ArgumentNullException(nameof(mqttManager));
            this.serialPortIndex = serialPortIndex;
            this.syncBaudRateEvent = eventAggregator?.GetEvent<SyncBaudRateEvent>() ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.serviceEvent = eventAggregator?.GetEvent<ServiceEvent>() ?? throw new ArgumentNullException(nameof(eventAggregator));
        }

        protected override Task OnExecPrev(PrevHandlerContext sData)
        {
            return Task.CompletedTask;
        }

        protected override async Task OnExecNext(NextHandlerContext data)
        {
            // Group publishes on port 0 as App2Device. The device types publish on serialPortIndex
            // as Device2App, and SerialDevice passes a null command instead of "0". Any other
            // RemoteType returns without publishing.
            if (RemoteType.Group == param.RemoteType)
            {
                await deviceManager.Publish(data.VsPortData, param.DeviceId, 0, MqttFunc.A_T, MqttDirection.App2Device, "0");
                return;
            }
            else if (RemoteType.UnSerialDevice == param.RemoteType)
            {
                await deviceManager.Publish(data.VsPortData, param.DeviceId, serialPortIndex, MqttFunc.A_T, MqttDirection.Device2App, "0");
                return;
            }
            else if (RemoteType.SerialDevice == param.RemoteType)
            {
                await deviceManager.Publish(data.VsPortData, param.DeviceId, serialPortIndex, MqttFunc.A_T, MqttDirection.Device2App, null);
                return;
            }
            else if (RemoteType.TcpSerialDevice == param.RemoteType)
            {
                await deviceManager.Publish(data.VsPortData, param.DeviceId, serialPortIndex, MqttFunc.A_T, MqttDirection.Device2App, "0");
                return;
            }
        }

        protected override Task OnChannelStarted(StartContext start)
        {
            this.comPort = start.StartParams.ComPort;

            if (RemoteType.Group == this.param.RemoteType)
            {
                // Blocking on the subscription means a failure surfaces as an exception thrown by
                // OnChannelStarted, not as a faulted Task. The key string must match the one in
                // OnChannelStopped.
                this.mqttManager.SubscribeTopic(this.param.DeviceId + "_MqttClientHandler_t_group", this.param.DeviceId, 0, MqttFunc.A_T, MqttDirection.Device2App, "0", this.OnReceived).GetAwaiter().GetResult();
                return Task.CompletedTask;
            }
            else if (RemoteType.UnSerialDevice == this.param.RemoteType)
            {
                this.mqttManager.SubscribeTopic(
                    $"{this.param.DeviceId}_MqttClientHandler_t_device_broadcast_{this.serialPortIndex}",
                    this.param.DeviceId,
                    serialPort: this.serialPortIndex,
                    MqttFunc.A_T,
                    MqttDirection.App2Device,
                    command: "0",
                     this.OnReceived).GetAwaiter().GetResult();
                return Task.CompletedTask;
            }
            else if (RemoteType.TcpSerialDevice == this.param.RemoteType)
            {
                this.mqttManager.SubscribeTopic(
                    $"{this.param.DeviceId}_MqttClientHandler_t_device_broadcast",
                    this.param.DeviceId,
                    serialPort: this.serialPortIndex,
                    MqttFunc.A_T,
                    MqttDirection.App2Device,
                    command: "0",
                     this.OnReceived).GetAwaiter().GetResult();
                return Task.CompletedTask;
            }
            else if (RemoteType.SerialDevice == this.param.RemoteType)
            {
                // Both change_mode subscriptions share one key, pass no receive callback, and are
                // made before the mode-change request is sent.
                this.mqttManager.SubscribeTopic(
                 $"{this.param.DeviceId}_MqttClientHandler_a",
                 this.param.DeviceId,
                 0,
                 MqttFunc.change_mode,
                 MqttDirection.App2Device, null).GetAwaiter().GetResult();

                this.mqttManager.SubscribeTopic(
                  $"{this.param.DeviceId}_MqttClientHandler_a",
                  this.param.DeviceId,
                  0,
                  MqttFunc.change_mode,
                  MqttDirection.Device2App, "000001").GetAwaiter().GetResult();

                this.logger.Verbose($"VP: send vs SendCloudChangeMode.", this.log_group);

                // If the device does not confirm within 5 seconds, start fails here, before the
                // renewal loop, the baud-rate subscription and the data topic are set up.
                if (false == this.mqttManager.PublishA_TChangeMode(this.param.DeviceId, this.serialPortIndex + 1, TimeSpan.FromSeconds(5)).GetAwaiter().GetResult())
                {
                    throw new DeviceCommunicationException("Transmission_Panel_Change_Mode_Failed");
                }

                this.logger.Verbose($"VP: send vs SendCloudChangeMode fin.", this.log_group);

                this.logger.Verbose("VP: start RenewalTimer.", this.log_group);
                // The token source must exist before the loop starts, because the loop reads it on
                // every pass.
                this.cts = new CancellationTokenSource();
                this.renewalTimer = Task.Factory.StartNew(RenewalTimer, TaskCreationOptions.LongRunning);
                this.logger.Verbose("VP: start RenewalTimer.", this.log_group);

                // The filter passes only events for this handler's port, and comPort was set at
                // the top of this method. With false as the third argument, Prism keeps only a
                // weak reference to the subscriber.
                this.syncBaudRateEvent.Subscribe(this.OnSyncBaudRate, Prism.Events.ThreadOption.BackgroundThread, false, e => e.PortName == this.comPort);

                // The data topic is subscribed last, so device data is delivered only after the
                // mode change has succeeded.
                this.mqttManager.SubscribeTopic(
                  $"{this.param.DeviceId}_MqttClientHandler_t_device_{this.serialPortIndex}",
                  this.param.DeviceId,
                  this.serialPortIndex,
                  MqttFunc.A_T,
                  MqttDirection.App2Device,
                  null,
                   this.OnReceived).GetAwaiter().GetResult();

                return Task.CompletedTask;
            }

            // Any RemoteType not handled above makes channel start fail.
            throw new NotSupportedException($"not supported {this.param.RemoteType}");
        }

        protected override async Task OnChannelStopped()
        {
            // A RemoteType without a branch here returns without doing anything.
            if (RemoteType.Group == this.param.RemoteType)
            {
                await this.mqttManager.UnSubscribeTopic(this.param.DeviceId + "_MqttClientHandler_t_group", this.param.DeviceId, 0, MqttFunc.A_T, MqttDirection.Device2App, "0");
                return;
            }
            else if (RemoteType.UnSerialDevice == this.param.RemoteType)
            {
                await this.mqttManager.UnSubscribeTopic(
                    $"{this.param.DeviceId}_MqttClientHandler_t_device_broadcast_{this.serialPortIndex}",
                    this.param.DeviceId,
                    serialPort: this.serialPortIndex,
                    MqttFunc.A_T,
                    MqttDirection.App2Device,
                    command: "0");
                return;
            }
            else if (RemoteType.TcpSerialDevice == this.param.RemoteType)
            {
                await this.mqttManager.UnSubscribeTopic(
                    $"{this.param.DeviceId}_MqttClientHandler_t_device_broadcast",
                    this.param.DeviceId,
                    serialPort: this.serialPortIndex,
                    MqttFunc.A_T,
                    MqttDirection.App2Device,
                    command: "0");
                return;
            }
            else if (RemoteType.SerialDevice == this.param.RemoteType)
            {
                // Cancelling first means the renewal loop stops at its next check, within about 3
                // seconds, and does not renew while the port is being released.
                this.cts?.Cancel();
                this.syncBaudRateEvent.Unsubscribe(this.OnSyncBaudRate);

                this.logger.Verbose($"VP: send vs SendCloudChangeMode.", this.log_group);

                // If exit is not confirmed within five seconds, the exception is raised after the
                // data topic below is unsubscribed.
                try
                {
                    // The exit request uses the same +1 port numbering and 5-second timeout as the
                    // mode change made at start.
                    if (false == await this.mqttManager.PublishA_TExitExclusiveMode(this.param.DeviceId, this.serialPortIndex + 1, TimeSpan.FromSeconds(5)))
                    {
                        throw new DeviceCommunicationException("Transmission_Panel_Change_Mode_Failed");
                    }

                    this.logger.Verbose($"VP: send vs SendCloudChangeMode fin.", this.log_group);
                }
                finally
                {
                    await this.mqttManager.UnSubscribeTopic(
                      $"{this.param.DeviceId}_MqttClientHandler_t_device_{this.serialPortIndex}",
                      this.param.DeviceId,
                      this.serialPortIndex,
                      MqttFunc.A_T,
                      MqttDirection.App2Device,
                      null);
                }

                return;
            }
        }

        protected override void PreparePrevContext(PrevHandlerContext c, MqttData data)
        {
            // The MqttData object is wrapped directly as the ISocketData that later handlers read
            // from the previous-direction context.
            c.SocketData = Arc<ISocketData>.CreateNew(data);
        }

        private void OnReceived(byte[] message)
        {
            // Messages with at least 3 bytes keep one or more bytes after the two skipped below. A
            // 2-byte message is only logged.
            if (message.Length < 3)
            {
                this.logger.Warning($"Mqtt T recv too short {this.param.DeviceId} {message.Length} [{message.ToHexString()}]", log_group);
                return;
            }

            // The message is wrapped with offset 2 and count Length − 2, so a 5-byte message
            // yields 3 bytes of channel data.
            base.WriteToChannel(new MqttData(this.param.DeviceId, message, 2, message.Length - 2));
        }

        private async Task RenewalTimer()
        {
            // The timestamp starts at loop start, so the first renewal is attempted about 300
            // seconds after the channel starts.
            long lastRenewalTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            int renewalPeriod = 5 * 60;
            int renewalRetry = 0;

            while (false == this.cts.IsCancellationRequested)
            {
                try
                {
                    var now = DateTimeOffset.UtcNow;

                    // Failures do not update lastRenewalTimestamp, so after one failed renewal the
                    // next attempt comes on the following 3-second pass, not 300 seconds later.
                    if (now.ToUnixTimeSeconds() - lastRenewalTimestamp >= renewalPeriod)
                    {
                        if (renewalRetry <= REVENAL_NUM)
                        {
                            this.logger.Verbose("Port renewaling " + this.param.DeviceId, log_group);
                            // This call blocks the loop for up to its 5-second timeout. On
                            // success, the timestamp and retry count are reset and status true is
                            // published.
                            if (false == this.mqttManager.PublishA_TRenewal(this.param.DeviceId, this.serialPortIndex + 1, TimeSpan.FromSeconds(5), RENEWAL_PERIOD).GetAwaiter().GetResult())
                            {
                                renewalRetry++;
                                logger.Error("Port renewal " + this.param.DeviceId + " failed!", new Exception("Renewal failed!"), log_group);
                            }
                            else
                            {
                                now = DateTimeOffset.UtcNow;
                                lastRenewalTimestamp = now.ToUnixTimeSeconds();
                                renewalRetry = 0;

                                this.serviceEvent.Publish(new ServiceEventArgs(5, new ChangeDevRenewalData()
                                {
                                    PortName = this.comPort,
                                    RenewalStatus = true
                                }));

                                this.logger.Verbose("Port" + this.comPort + " renewal " + this.param.DeviceId, log_group);
                            }
                        }
                        else
                        {
                            // This branch is reached after 11 failures in a row, each counted
                            // either by a false result or by an exception. It publishes status
                            // false and cancels cts, and the while check ends the loop after the
                            // next delay.
                            this.serviceEvent.Publish(new ServiceEventArgs(5, new ChangeDevRenewalData()
                            {
                                PortName = this.comPort,
                                RenewalStatus = false
                            }));

                            this.cts?.Cancel();
                        }
                    }
                }
                catch (Exception error)
                {
                    // An exception counts against the same retry limit as a refused renewal.
                    renewalRetry++;
                    this.logger.Error("Renewal failed!", error, log_group);
                }

                // This is the polling interval for both the due-time check and the cancellation
                // check.
                await Task.Delay(3000);
            }
        }

        private void OnSyncBaudRate(SyncBaudRateEventArgs e)
        {
            if (RemoteType.SerialDevice == this.param.RemoteType)
            {
                // Prism calls this on a background thread. The serial settings from the event are
                // sent with the +1 port number, and a missing confirmation within 5 seconds
                // throws.
                if (false == this.mqttManager.PublishA_SerialCommand(this.param.DeviceId, this.serialPortIndex + 1, TimeSpan.FromSeconds(5), e.BaudRate, e.Parity, e.WordLength, e.StopBits).ConfigureAwait(false).GetAwaiter().GetResult())
                {
                    throw new DeviceCommunicationException("Transmission_Panel_Change_Mode_Failed");
                }

                return;
            }
        }
    }
}
