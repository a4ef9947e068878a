/*
 * Runs a window that links one virtual serial port to a cloud device by writing requests to a
 * channel and reading the replies from another. Loaded and Start each begin a reader loop over
 * cmdReader that completes or faults linkTask, then call LinkCore or ReLinkCore, which send a
 * LinkRemote request and wait on linkTask inside a progress dialog. When IsOldDevice is 1, device
 * polling is paused before linking, and a renewal loop starts once a Start reply arrives after a
 * successful pause. Stop, Closing and a false renewal event send UnlinkRemote and, for those
 * devices, turn polling back on. Service events from the event aggregator push port status and
 * counters into VsPortCloudViewModel, and Dispose unsubscribes and sends DeletePort.
 */
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;
using System;
using System.Windows;
using Prism.Events;
using Common.Events;
using System.Windows.Input;
using UICore.VsPortIO;
using System.ComponentModel;
using Common.Rpc.Grpc.Device;
using Common.Models;
using UICore.Abstractions;
using UICore.Views;
using Common.Rpc.Grpc.Common;
using UICore.Rpc;
using Common.Utils;
using System.Threading.Tasks;
using System.Threading.Channels;
using System.Threading;

namespace UICore.ViewModels
{
    public class CloudSerialDeviceTransparentViewModel : BaseViewModel
    {
        /// <summary>
        /// Parent for the progress dialogs, and the window that Closing shuts once the unlink has
        /// finished.
        /// </summary>
        private readonly Window owner;
        private readonly Serial2DeviceViewModel deviceViewModel;
        private readonly IEventAggregator eventAggregator;
        private readonly IRpcDeviceManager rpcDeviceManager;
        /// <summary>
        /// Kept so Dispose can unsubscribe the same three handlers that the constructor registered.
        /// </summary>
        private readonly Common.Events.ServiceEvent serviceEvent;

        /// <summary>
        /// Starts from the vsPortRpc passed in; LinkCore replaces it with a freshly queried port
        /// after a successful link.
        /// </summary>
        private CloudVsPortViewModel vsPortCloudViewModel;
        /// <summary>
        /// False while a link is active or in progress, true after an error or unlink. Closing
        /// reads the backing field to decide whether to unlink before the window may close.
        /// </summary>
        private bool restartVisibility;
        private string portName;
        private readonly RpcVsPortCloudManager rpcVsPortCloudManager;
        private readonly VsPortRpcModel vsPortRpc;
        /// <summary>
        /// Result of the request to pause polling. The reader loop treats false as a failed start
        /// for old devices, and clears it after the first Start reply so the renewal task is
        /// started only once per pause.
        /// </summary>
        private bool isPausePollingStatus;
        private Task renewalTimer;
        private CancellationTokenSource ctsTimer;
        /// <summary>
        /// RenewalTimer halves this to 3000 and compares it with elapsed Unix milliseconds. So the
        /// polling status is checked once at least 3000 ms have passed since the last check, and
        /// the loop itself wakes every 3000 ms.
        /// </summary>
        private const int RENEWAL_PERIOD = 6000; //延长的过期时间
        private readonly RpcClientManager rpcClientManager;
        private readonly string deviceId;
        /// <summary>
        /// Replies to the link requests; read only by the loops started in Loaded and Start.
        /// </summary>
        private readonly ChannelReader<SingleChannelArgs> cmdReader;
        private readonly RpcVsPortCloudManager.SingleChannelWriter channelRequest;
        /// <summary>
        /// Only cancelled in Dispose, which releases whoever awaits it.
        /// </summary>
        private readonly TaskCompletionSource<int> respone;
        /// <summary>
        /// Replaced at the start of every link attempt; the reader loop completes it on a Start
        /// reply or faults it on failure, which ends the await in LinkCore or ReLinkCore.
        /// </summary>
        private TaskCompletionSource<int> linkTask;
        /// <summary>
        /// Stops both the reader loop and RenewalTimer; Start swaps in a new source because Closing
        /// or Stop may already have cancelled the old one.
        /// </summary>
        private CancellationTokenSource cts=new CancellationTokenSource();

        /// <summary>
        /// Most arguments are null-checked, but request, respone, portName and vsPortRpc are stored
        /// as given. The handlers are subscribed with keepSubscriberReferenceAlive false, so Prism
        /// holds them weakly, and each runs on a background thread.
        /// </summary>
        public CloudSerialDeviceTransparentViewModel(Window owner,
                                             RpcVsPortCloudManager.SingleChannelWriter request,
                                             TaskCompletionSource<int> respone,
                                             IEventAggregator eventAggregator,
                                             IRpcDeviceManager rpcDeviceManager,
                                             Serial2DeviceViewModel deviceVM,
                                             string portName,
                                             RpcVsPortCloudManager rpcVsPortCloudManager,
                                             VsPortRpcModel vsPortRpc,
                                             RpcClientManager rpcClientManager,
                                             string deviceId,
                                             ChannelReader<SingleChannelArgs> cmdReader)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.channelRequest = request;
            this.respone = respone; ;
            this.deviceViewModel = deviceVM ?? throw new ArgumentNullException(nameof(deviceVM));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.rpcDeviceManager = rpcDeviceManager ?? throw new ArgumentNullException(nameof(rpcDeviceManager));
            this.portName = portName;
            this.rpcVsPortCloudManager = rpcVsPortCloudManager ?? throw new ArgumentNullException(nameof(rpcVsPortCloudManager));
            this.vsPortRpc = vsPortRpc;
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.deviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
            this.cmdReader = cmdReader ?? throw new ArgumentNullException(nameof(cmdReader));

            this.serviceEvent = this.eventAggregator.GetEvent<ServiceEvent>();
            // IoChannelChanged and ExceptionCatch share one handler, and both are unpacked as
            // IoChannelChangedOriginalData.
            this.serviceEvent.Subscribe(OnServiceEvent, ThreadOption.BackgroundThread, false, e => e.EventType == ServiceEventType.IoChannelChanged ||
                                                              e.EventType == ServiceEventType.ExceptionCatch);
            this.serviceEvent.Subscribe(OnServiceEventCounter, ThreadOption.BackgroundThread, false, e => e.EventType == ServiceEventType.IoChannelReceiveCounterChanged);
            this.serviceEvent.Subscribe(OnServiceEventChangeRenewal, ThreadOption.BackgroundThread, false, e => e.EventType == ServiceEventType.DevRenewalChanged);


            isPausePollingStatus = false;
            this.vsPortCloudViewModel = new CloudVsPortViewModel(vsPortRpc, deviceViewModel.DeviceStatus);
        }


        public Serial2DeviceViewModel DeviceViewModel => this.deviceViewModel;

        public CloudVsPortViewModel VsPortCloudViewModel
        {
            get => vsPortCloudViewModel;
            set => SetProperty(ref vsPortCloudViewModel, value);
        }

        public bool RestartVisibility
        {
            get => restartVisibility;
            set => SetProperty(ref restartVisibility, value);
        }
        public string PortName
        {
            get => portName;
            set => SetProperty(ref portName, value);
        }
        /// <summary>
        /// Each read of these properties builds a new command object around the same private
        /// method.
        /// </summary>
        public ICommand LoadedCommand => new AnotherCommandImplementation(Loaded);
        public ICommand ClosingCommand => new AnotherCommandImplementation(Closing);
        public ICommand StartCommand => new AnotherCommandImplementation(Start);
        public ICommand StopCommand => new AnotherCommandImplementation(Stop);
        public ICommand ResetCommand => new AnotherCommandImplementation(Reset);
        public ICommand MonitoringCommand => new AnotherCommandImplementation(Monitoring);

        /// <summary>
        /// The outer Task.Run keeps the work off the UI thread. The inner reader task is started,
        /// not awaited, before LinkCore so it is already listening when the LinkRemote request is
        /// written. The loop ends when the channel completes, or after WaitToReadAsync returns
        /// while cts is cancelled.
        /// </summary>
        private void Loaded(object e)
        {
            Task.Run(() =>
            {
                //等待IO在线
                Task.Run(async () =>
                {
                    while (await cmdReader.WaitToReadAsync() && !cts.IsCancellationRequested)
                    {
                        var c = await cmdReader.ReadAsync();
                        // An Error reply faults linkTask, so the await in LinkCore throws inside
                        // the progress dialog, and the restart control becomes visible.
                        if (c.Type == SingleChannelRequest.Types.Type.Error)
                        {
                            RestartVisibility = true;
                            linkTask.TrySetException(new Exception("Start failed!"));
                        }
                        else if (DeviceViewModel.IsOldDevice == 1)
                        {
                            if (isPausePollingStatus == false)
                            {
                                RestartVisibility = true;
                                linkTask.TrySetException(new Exception("Start failed!"));
                            }
                            else if (c.Type == SingleChannelRequest.Types.Type.Start)
                            {
                                if (isPausePollingStatus == true)
                                {
                                    ctsTimer = new CancellationTokenSource();
                                    //开启续期任务
                                    renewalTimer = Task.Factory.StartNew(RenewalTimer, TaskCreationOptions.LongRunning);

                                }
                                isPausePollingStatus = false;
                                linkTask.TrySetResult(3);
                            }
                        }
                        else if (c.Type == SingleChannelRequest.Types.Type.Start)
                        {
                            linkTask.TrySetResult(3);
                        }
                    }
                });
                LinkCore();
            });
        }

        /// <summary>
        /// Every 3000 ms the loop checks whether enough time has passed and then asks the server
        /// for the device's polling status. PollingStatus 1 triggers Stop, which for old devices
        /// also cancels cts and so ends this loop. Example: last check at t=0, loop wakes at
        /// t=3000, 3000 &gt;= 3000, so the query runs and the tick resets.
        /// </summary>
        private async Task RenewalTimer()
        {
            var timeTick = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var renewal_period = RENEWAL_PERIOD >> 1;
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    if (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - timeTick >= renewal_period)
                    {
                        var rpcDevicePollingStatusNotice = await rpcDeviceManager.GetDevicePollingStatus(deviceViewModel.DeviceId);
                        if (rpcDevicePollingStatusNotice.PollingStatus == 1)
                        {
                            Stop(null);
                            ctsTimer?.Cancel();
                        }
                        timeTick = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    }
                }
                catch (Exception)
                {
                    // A failed query also resets the tick, so the next attempt waits a full
                    // interval instead of retrying at once.
                    timeTick = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                }
                await Task.Delay(3000);
            }
        }

        /// <summary>
        /// Window-closing hook. The first pass with an active link cancels the close, unlinks in a
        /// dialog, sets RestartVisibility to true, and closes the owner from the dialog's
        /// completion callback. That second Close sees restartVisibility true and lets the window
        /// shut.
        /// </summary>
        private void Closing(object e)
        {
            if (e is CancelEventArgs closing)
            {
                // Cancelled before the unlink so the reader loop and renewal loop stop no matter
                // which branch follows.
                cts.Cancel();
                if (restartVisibility == false)
                {
                    closing.Cancel = true;
                    // Old devices are linked and unlinked as TcpSerialDevice; the same choice is
                    // made in every request this class sends.
                    RemoteType remoteType = RemoteType.SerialDevice;
                    if (deviceViewModel.IsOldDevice == 1)
                    {
                        remoteType = RemoteType.TcpSerialDevice;
                    }
                    Application.Current.ShowNotMainProgressDialogTask(async () =>
                    {
                        await channelRequest.WriteAsync(new AddSingleVsPortChannelRequest()
                        {
                            Type = AddSingleVsPortChannelRequestType.UnlinkRemote,
                            Param = Google.Protobuf.WellKnownTypes.Any.Pack(new MqttClient2VsPortChannelRequest()
                            {
                                Sn = DeviceViewModel.DeviceId,
                                RemoteType = remoteType,
                                PortName = portName
                            })
                        });
                        if (deviceViewModel.IsOldDevice == 1)
                        {
                            //恢复轮训
                            var isOk = await rpcDeviceManager.GetEditDevicePollingStatus(deviceViewModel.DeviceId, 1);
                            cts?.Cancel();
                        }
                        RestartVisibility = true;
                     }, owner, null, "CloudSerialDeviceTransparentWindow_CreateRootDialog", null, null, null, true, true, false, null, () =>
                     {
                         // The completion callback may not be on the UI thread, so the Close call
                         // is sent to the dispatcher.
                         Application.Current.Invoke(() =>
                         {
                            owner.Close(); 
                         });
                     });
                }
            }
        }
        /// <summary>
        /// Same unlink as Closing but the window stays open; RestartVisibility becomes true in the
        /// completion callback. It is also reached from background threads through RenewalTimer and
        /// OnServiceEventChangeRenewal.
        /// </summary>
        private void Stop(object obj)
        {
            RemoteType remoteType = RemoteType.SerialDevice;
            if (deviceViewModel.IsOldDevice == 1)
            {
                remoteType = RemoteType.TcpSerialDevice;
            }
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                await channelRequest.WriteAsync(new AddSingleVsPortChannelRequest()
                {
                    Type = AddSingleVsPortChannelRequestType.UnlinkRemote,
                    Param = Google.Protobuf.WellKnownTypes.Any.Pack(new MqttClient2VsPortChannelRequest()
                    {
                        Sn = DeviceViewModel.DeviceId,
                        RemoteType = remoteType,
                        PortName = portName
                    })
                });
                if (deviceViewModel.IsOldDevice == 1)
                {
                    //恢复轮训
                    var isOk = await rpcDeviceManager.GetEditDevicePollingStatus(deviceViewModel.DeviceId, 1);
                    cts?.Cancel();

                }
            }, this.owner, null, "CloudSerialDeviceTransparentWindow_CreateRootDialog", null, null, null, true, true, false, null, () =>
             {
                 RestartVisibility = true;
             }); ;
        }

        /// <summary>
        /// Restart path. It uses a new cts, the same reader loop as Loaded, and then ReLinkCore,
        /// which does not rebuild VsPortCloudViewModel.
        /// </summary>
        private void Start(object obj)
        {
            cts = new CancellationTokenSource();

            Task.Run(() =>
            {
                //等待IO在线
                Task.Run(async () =>
                {
                    while (await cmdReader.WaitToReadAsync() && !cts.IsCancellationRequested)
                    {
                        var c = await cmdReader.ReadAsync();
                        if (c.Type == SingleChannelRequest.Types.Type.Error)
                        {
                            RestartVisibility = true;
                            linkTask.TrySetException(new Exception("Start failed!"));
                        }
                        else if (DeviceViewModel.IsOldDevice == 1)
                        {
                            if (isPausePollingStatus == false)
                            {
                                RestartVisibility = true;
                                linkTask.TrySetException(new Exception("Start failed!"));
                            }
                            else if (c.Type == SingleChannelRequest.Types.Type.Start)
                            {
                                if (isPausePollingStatus == true)
                                {
                                    ctsTimer = new CancellationTokenSource();
                                    //开启续期任务
                                    renewalTimer = Task.Factory.StartNew(RenewalTimer, TaskCreationOptions.LongRunning);

                                }
                                isPausePollingStatus = false;
                                linkTask.TrySetResult(3);
                            }
                        }
                        else if (c.Type == SingleChannelRequest.Types.Type.Start)
                        {
                            linkTask.TrySetResult(3);
                        }
                    }
                });
                ReLinkCore();
            });
        }

        /// <summary>
        /// Asks the server to reset the counters of this one port by name, and clears the local
        /// counters only after that call has returned.
        /// </summary>
        private void Reset(object obj)
        {
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                var rpcClient = rpcClientManager.GetCloudDeviceCommandClient();
                var names = new ListOfStrings();
                names.List.Add(portName);
                var req = new Common.Rpc.Grpc.Device.ResetCounterRequest
                {
                    Names = names
                };
                await rpcClient.ResetCounter(req, CancellationTokenSourceExtension.CreateDelayToken()).Ok();
                this.vsPortCloudViewModel.ClearCounter();
            }, this.owner, null, "CloudSerialDeviceTransparentWindow_CreateRootDialog");
        }
   
        /// <summary>
        /// Opens the monitoring window; Autofac matches comName and deviceName to its view model's
        /// constructor parameters by name.
        /// </summary>
        private void Monitoring(object obj)
        {
            Application.Current.OpenNewWindow<DataMonitoringWindow, DataMonitoringWindowViewModel>(
              null,
              new Autofac.NamedParameter("comName", portName),
              new Autofac.NamedParameter("deviceName", deviceViewModel.DeviceId)
          );
        }

        /// <summary>
        /// The port-name list can hold this port, this device id, or both. For the port, every flag
        /// set in Type is applied in turn; for example, Type with SerialStatus and SerialReceived
        /// set gives two UpdateStatus calls.
        /// </summary>
        private void OnServiceEvent(ServiceEventArgs e)
        {
            Common.Rpc.Grpc.Event.IoChannelChangedOriginalData originalData = e.OriginalData.Unpack<Common.Rpc.Grpc.Event.IoChannelChangedOriginalData>();
            if (originalData.PortNames.List.Contains(this.portName))
            {
                var type = (Common.Models.IoChannelChangedOriginalDataType)originalData.Type;

                foreach (Common.Models.IoChannelChangedOriginalDataType t in Enum.GetValues(typeof(Common.Models.IoChannelChangedOriginalDataType)))
                {
                    if (type.HasFlag(t))
                    {
                        this.vsPortCloudViewModel.UpdateStatus(t, originalData);
                    }
                }
            }
            // A match on the device id updates only the device status, without going through the
            // flag loop.
            if (originalData.PortNames.List.Contains(this.deviceId))
            {
                this.vsPortCloudViewModel.DeviceStatus = (Common.Models.DeviceStatus)originalData.NewData.DeviceStatus;
            }
        }

        private void OnServiceEventCounter(ServiceEventArgs e)
        {
            Common.Rpc.Grpc.Event.CounterCurrentOriginalData originalData = e.OriginalData.Unpack<Common.Rpc.Grpc.Event.CounterCurrentOriginalData>();
            // Counter data is keyed by port name; updates for other ports are ignored.
            if (originalData.Data.TryGetValue(this.portName, out var ioChannelCounter))
            {
                this.vsPortCloudViewModel.SerialReceived = ioChannelCounter.SerialReceived;
                this.vsPortCloudViewModel.NetReceived = ioChannelCounter.NetReceived;
            }
        }

        private void OnServiceEventChangeRenewal(ServiceEventArgs e)
        {
            Common.Rpc.Grpc.Event.ChangeDevRenewalData originalData = e.OriginalData.Unpack<Common.Rpc.Grpc.Event.ChangeDevRenewalData>();
            // Renewal ending for the device tears the link down through the same path as the Stop
            // button.
            if (originalData.RenewalStatus == false)
            {
                Stop(null);
            }
        }

        /// <summary>
        /// Same link sequence as LinkCore, but it ends once the reply arrives.
        /// </summary>
        private void ReLinkCore()
        {
            RestartVisibility = false;
            RemoteType remoteType = RemoteType.SerialDevice;
            if (deviceViewModel.IsOldDevice == 1)
            {
                remoteType = RemoteType.TcpSerialDevice;
            }


            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                // Created inside the dialog task, before the request is written, so the reply to
                // this request completes this attempt's source.
                linkTask = new TaskCompletionSource<int>();
                //暂停该云设备轮训指令
                if (deviceViewModel.IsOldDevice == 1)
                {
                    // Passing 0 asks the server to pause polling; the returned bool is what the
                    // reader loop checks when a reply comes in.
                    var isPausePolling = await rpcDeviceManager.GetEditDevicePollingStatus(deviceViewModel.DeviceId, 0);
                    isPausePollingStatus = isPausePolling;
                }
                await channelRequest.WriteAsync(new AddSingleVsPortChannelRequest()
                {
                    Type = AddSingleVsPortChannelRequestType.LinkRemote,
                    Param = Google.Protobuf.WellKnownTypes.Any.Pack(new MqttClient2VsPortChannelRequest()
                    {
                        Sn = DeviceViewModel.DeviceId,
                        RemoteType = remoteType,
                        PortName = portName
                    })
                });

                // Keeps the progress dialog open until the reader loop completes or faults
                // linkTask; a fault surfaces in the dialog.
                await linkTask.Task;
            }, owner, null, "CloudSerialDeviceTransparentWindow_CreateRootDialog");
        }
        /// <summary>
        /// Used on first load. After the link reply it waits two seconds, reads the port at index 0
        /// from the server, rebuilds VsPortCloudViewModel with the current device status, and
        /// raises DeviceStatusDisplay so bindings refresh.
        /// </summary>
        private void LinkCore()
        {
            RestartVisibility = false;
            RemoteType remoteType = RemoteType.SerialDevice;
            if (deviceViewModel.IsOldDevice == 1)
            {
                remoteType = RemoteType.TcpSerialDevice;
            }

            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                linkTask = new TaskCompletionSource<int>();
                //暂停该云设备轮训指令
                if (deviceViewModel.IsOldDevice == 1)
                {
                    var isPausePolling = await rpcDeviceManager.GetEditDevicePollingStatus(deviceViewModel.DeviceId, 0);
                    isPausePollingStatus = isPausePolling;
                }

                await channelRequest.WriteAsync(new AddSingleVsPortChannelRequest()
                {
                    Type = AddSingleVsPortChannelRequestType.LinkRemote,
                    Param = Google.Protobuf.WellKnownTypes.Any.Pack(new MqttClient2VsPortChannelRequest()
                    {
                        Sn = DeviceViewModel.DeviceId,
                        RemoteType = remoteType,
                        PortName = portName
                    })
                });

                await linkTask.Task;
                await Task.Delay(2 * 1000);
                var vsPort = await rpcVsPortCloudManager.GetSingelVsPort(0);
                VsPortCloudViewModel = new CloudVsPortViewModel(vsPort, deviceViewModel.DeviceStatus);
                VsPortCloudViewModel.Update("DeviceStatusDisplay");
            }, owner, null, "CloudSerialDeviceTransparentWindow_CreateRootDialog");
        }

        /// <summary>
        /// Removes the handlers, blocks until the DeletePort request is written, then cancels
        /// respone; this runs only once thanks to disposedValue.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    this.serviceEvent.Unsubscribe(OnServiceEvent);
                    this.serviceEvent.Unsubscribe(OnServiceEventCounter);
                    this.serviceEvent.Unsubscribe(OnServiceEventChangeRenewal);
                    channelRequest.WriteAsync(new AddSingleVsPortChannelRequest()
                        {
                            Type=AddSingleVsPortChannelRequestType.DeletePort
                        }).GetAwaiter().GetResult();
                    respone.TrySetCanceled();
                }
            }
            base.Dispose(disposing);
        }
    }

}
