/*
 * Links each listed serial port of one device to a remote transparent channel, and shows each
 * port's link state, counters and status as a grid row. Link, unlink and delete requests go out
 * through per-port channel writers. Replies come back on per-port channel readers, where a reader
 * loop turns each reply into row status and settles the shared linkTask that the sender awaits.
 * Loaded links the ports one after another; Closing and the lease-ended event unlink every linked
 * port; the row commands stop or restart a single port. The cts source, linkTask,
 * isPausePollingStatus and EngrossStatus are shared by all these paths, so replacing or cancelling
 * one affects every path.
 */
using Autofac;
using Common;
using Common.Abstractions;
using Common.Events;
using Common.Models;
using Common.Rpc.Grpc;
using Common.Rpc.Grpc.Common;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Common.Utils;
using Google.Protobuf;
using JetBrains.Annotations;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using UICore.Abstractions;
using UICore.Rpc;
using UICore.VsPortIO;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;
using UICore.Wpf.Utils;
using UICore.Views;
using Any = Google.Protobuf.WellKnownTypes.Any;

namespace UICore.ViewModels
{
    public class CloudSerialDeviceTransparentNewViewModel : BaseViewModel
    {
        /// <summary>
        /// Window that owns the progress dialogs; Closing closes it once unlinking has finished.
        /// </summary>
        private readonly Window owner;
        private readonly Serial2DeviceViewModel deviceViewModel;
        private readonly IEventAggregator eventAggregator;
        private readonly IRpcDeviceManager rpcDeviceManager;
        private readonly ServiceEvent serviceEvent;
        /// <summary>
        /// Binding wrapper over list; it is rebuilt after channel replies so the grid picks up row
        /// changes.
        /// </summary>
        private CloudSerialDeviceBindingList dataList;
        private int dataSelectedIndex;
        /// <summary>
        /// Last status text looked up from resources. Reader loops, Stop and its callback all write
        /// it, and Start's reader applies whatever value it holds after its branches.
        /// </summary>
        private string EngrossStatus;
        private readonly RpcVsPortCloudManager rpcVsPortCloudManager;
        /// <summary>
        /// Cancelled by Closing, and by Stop and the lease-ended handler for IsOldDevice == 1.
        /// Loops read this field on each pass, so after Start replaces it they check the new,
        /// uncancelled source.
        /// </summary>
        private CancellationTokenSource cts = new CancellationTokenSource();
        /// <summary>
        /// For IsOldDevice == 1, holds the last GetEditDevicePollingStatus result. A reader accepts
        /// a Start reply only while it is true, and clears it after starting the renewal loop.
        /// </summary>
        bool isPausePollingStatus;

        /// <summary>
        /// 过期检测线程
        /// </summary>
        private Task renewalTimer;
        /// <summary>
        /// Recreated each time the renewal loop is started and cancelled when the lease pauses;
        /// RenewalTimer itself tests cts for its loop condition.
        /// </summary>
        private CancellationTokenSource ctsTimer;
        /// <summary>
        /// Milliseconds. RenewalTimer halves it to 3000 ms and uses that as both its sleep and its
        /// query interval.
        /// </summary>
        const int RENEWAL_PERIOD = 6000;

        private bool isSelected = false;

        private Visibility isshowreset;
        private Visibility isshowrestart;
        /// <summary>
        /// One row per entry of lisSerialPortIndex, in that order; rows are looked up by
        /// SerialPortIndex, not by position.
        /// </summary>
        private List<CloudSerialDeviceViewModel> list = new List<CloudSerialDeviceViewModel>();
        /// <summary>
        /// Set at the end of the unlinking dialog in Closing, so the second Closing raised by
        /// owner.Close() lets the window close.
        /// </summary>
        private bool isClosed;
        /// <summary>
        /// The eight-slot initializers on these arrays are replaced by the constructor arguments.
        /// Every array is indexed by serial port index, so each array passed in needs an entry at
        /// every index in lisSerialPortIndex.
        /// </summary>
        private readonly string[] portName = new string[8];

        private readonly VsPortRpcModel[] vsPortRpc = new VsPortRpcModel[8];
        private readonly RpcClientManager rpcClientManager;
        private readonly ISimpleLogger logger;
        private readonly string remark;
        private readonly List<int> lisSerialPortIndex = new List<int>();
        private readonly ChannelReader<SingleChannelArgs>[] cmdReader = new ChannelReader<SingleChannelArgs>[8];
        private readonly RpcVsPortCloudManager.SingleChannelWriter[] channelRequest = new RpcVsPortCloudManager.SingleChannelWriter[8];
        /// <summary>
        /// Only used by Dispose, which cancels the entry for each listed port.
        /// </summary>
        private readonly TaskCompletionSource<int>[] respone = new TaskCompletionSource<int>[8];
        /// <summary>
        /// Replaced before each LinkRemote request and settled by a reader loop: a result on a
        /// Start reply, and an exception on Error or when polling was not paused. The sender awaits
        /// it before moving on.
        /// </summary>
        private TaskCompletionSource<int> linkTask;
        /// <summary>
        /// Required dependencies throw ArgumentNullException when null; request, respone, portName,
        /// vsPortRpc and lisSerialPortIndex are stored without a check.
        /// </summary>
        public CloudSerialDeviceTransparentNewViewModel([NotNull] Window owner, RpcVsPortCloudManager.SingleChannelWriter[] request, TaskCompletionSource<int>[] respone, IEventAggregator eventAggregator, IRpcDeviceManager rpcDeviceManager, [NotNull] Serial2DeviceViewModel deviceVM, string[] portName, RpcVsPortCloudManager rpcVsPortCloudManager, VsPortRpcModel[] vsPortRpc, RpcClientManager rpcClientManager, ChannelReader<SingleChannelArgs>[] cmdReader, List<int> lisSerialPortIndex, ISimpleLogger logger, string remark)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            channelRequest = request;
            this.respone = respone;
            deviceViewModel = deviceVM ?? throw new ArgumentNullException(nameof(deviceVM));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            this.rpcDeviceManager = rpcDeviceManager ?? throw new ArgumentNullException(nameof(rpcDeviceManager));
            this.portName = portName;
            this.remark = remark;
            this.rpcVsPortCloudManager = rpcVsPortCloudManager ?? throw new ArgumentNullException(nameof(rpcVsPortCloudManager));
            this.vsPortRpc = vsPortRpc;
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.lisSerialPortIndex = lisSerialPortIndex;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.cmdReader = cmdReader ?? throw new ArgumentNullException(nameof(cmdReader));
            serviceEvent = eventAggregator.GetEvent<ServiceEvent>();
            // Prism handlers run on background threads, held by weak reference
            // (keepSubscriberReferenceAlive false), and each filter lets through only its own
            // event types; Dispose unsubscribes all three.
            serviceEvent.Subscribe(OnServiceEvent, ThreadOption.BackgroundThread, false, e => (EnumServiceEventType)e.EventType == EnumServiceEventType.ReadIoChannelChanged || (EnumServiceEventType)e.EventType == EnumServiceEventType.CommandIoInvoking);
            serviceEvent.Subscribe(OnServiceEventCounter, ThreadOption.BackgroundThread, false, e => (EnumServiceEventType)e.EventType == EnumServiceEventType.DeviceCounterChanged);
            serviceEvent.Subscribe(OnServiceEventChangeRenewal, ThreadOption.BackgroundThread, false, e => (EnumServiceEventType)e.EventType == EnumServiceEventType.ChangeRenewal);
            isPausePollingStatus = false;
            foreach (var SerialPortIndex in lisSerialPortIndex)
            {
                // Row label: index 0 keeps remark as is, and any other index gets a one-based
                // suffix, e.g. index 2 gives "remark(3)".
                var item = new CloudSerialDeviceViewModel(vsPortRpc[SerialPortIndex], deviceViewModel.DeviceStatus,
                    deviceViewModel.DeviceId, SerialPortIndex > 0 ? $"{remark}({SerialPortIndex + 1})" : remark, "",
                    SerialPortIndex);
                list.Add(item);
            }
            DataList = new CloudSerialDeviceBindingList(list);
        }
        public int DataSelectedIndex
        {
            get => dataSelectedIndex;
            set => SetProperty(ref dataSelectedIndex, value);
        }
        public CloudSerialDeviceBindingList DataList
        {
            get => dataList;
            set => SetProperty(ref dataList, value);
        }
        public Serial2DeviceViewModel DeviceViewModel => deviceViewModel;
        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
        public Visibility IsShowReset
        {
            get => isshowreset;
            set => SetProperty(ref isshowreset, value);
        }
        public Visibility IsShowRestart
        {
            get => isshowrestart;
            set => SetProperty(ref isshowrestart, value);
        }


        /// <summary>
        /// Each getter builds a new command object on every read.
        /// </summary>
        public ICommand LoadedCommand => new AnotherCommandImplementation(Loaded);
        public ICommand ClosingCommand => new AnotherCommandImplementation(Closing);
        public ICommand MonitoringCommand => new AnotherCommandImplementation(Monitoring);
        public ICommand ResetCounterCommand => new AnotherCommandImplementation(ResetCounter);
        public ICommand BtnExitStatusCommand => new AnotherCommandImplementation(BtnExit);

        public ICommand BtnRestartStatusCommand => new AnotherCommandImplementation(BtnRestart);
        public ICommand SelectionChangedCommand => new AnotherCommandImplementation(SelectionChanged);

        /// <summary>
        /// Starts two tasks that share the local serialPortIndex and CloudSerialDevice. One links
        /// the ports in list order, and the other reads replies for whichever port is being linked.
        /// </summary>
        private void Loaded(object e)
        {
            // -1 means no port has been picked yet. The linking task sets it before each request,
            // so the reader's cmdReader[serialPortIndex] follows the current port.
            int serialPortIndex = -1;
            // Captured by both lambdas and reassigned by the linking task, so reply status lands
            // on the row of the port being linked.
            var CloudSerialDevice = list.Find((tx) => tx.SerialPortIndex == serialPortIndex);
            Task.Run(async () =>
            {
                // Polls every 10 ms until the linking task has chosen the first port.
                while (serialPortIndex == -1)
                {
                    await Task.Delay(10);
                }

                // cts is tested only after WaitToReadAsync returns, so cancelling does not wake a
                // waiting reader. The loop ends when the channel completes, or when a reply
                // arrives after cancellation.
                while (await cmdReader[serialPortIndex].WaitToReadAsync() && !cts.IsCancellationRequested)
                {
                    var res = await cmdReader[serialPortIndex].ReadAsync();
                    // An Error reply marks the row interrupted and faults linkTask, which the
                    // linking task catches and logs before it moves to the next port.
                    if (res.Type == SingleChannelRequest.Types.Type.Error)
                    {
                        EngrossStatus = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                            "Cloud_Device_Serial_Transparent_Channel_Interrupted");
                        CloudSerialDevice.UpdateDengross(EngrossStatus);
                        CloudSerialDevice.IsChannaled = false;
                        linkTask.TrySetException(new Exception("Start failed!"));
                    }

                    else if (deviceViewModel.IsOldDevice == 1)
                    {
                        // For IsOldDevice == 1, a non-Error reply fails the link unless the
                        // polling query returned true. With true, only a Start reply links the
                        // port.
                        if (!isPausePollingStatus)
                        {
                            EngrossStatus = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                                "Cloud_Device_Serial_Transparent_Channel_Interrupted");
                            CloudSerialDevice.UpdateDengross(EngrossStatus);
                            CloudSerialDevice.IsChannaled = false;
                            linkTask.TrySetException(new Exception("Start failed!"));
                        }
                        else if (res.Type == SingleChannelRequest.Types.Type.Start)
                        {
                            if (isPausePollingStatus)
                            {
                                ctsTimer = new CancellationTokenSource();
                                // Starts the lease check loop on a long-running thread, with a
                                // fresh ctsTimer.
                                renewalTimer = Task.Factory.StartNew(RenewalTimer, TaskCreationOptions.LongRunning);
                            }

                            // Cleared after a success, so a later reply fails unless the flag is
                            // queried again; the linking task re-queries it before each port.
                            isPausePollingStatus = false;
                            EngrossStatus = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                                "Cloud_Device_Serial_Transparent_Channel_Transmitted");
                            CloudSerialDevice.UpdateDengross(EngrossStatus);

                            CloudSerialDevice.IsChannaled = true;
                            linkTask.TrySetResult(SingleChannelRequest.Types.Type.Start);
                        }
                    }
                    else if (res.Type == SingleChannelRequest.Types.Type.Start)
                    {
                        EngrossStatus = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                            "Cloud_Device_Serial_Transparent_Channel_Transmitted");
                        CloudSerialDevice.UpdateDengross(EngrossStatus);
                        CloudSerialDevice.IsChannaled = true;
                        linkTask.TrySetResult(SingleChannelRequest.Types.Type.Start);
                    }

                    // A new binding list after each reply hands the grid the updated rows. The 2 s
                    // pause then delays the next read.
                    DataList = new CloudSerialDeviceBindingList(list);
                    await Task.Delay(2000);
                }
            });
            // Links ports strictly one at a time inside a progress dialog: a failure on one port
            // is logged and the next port is still tried.
            Task.Run(() =>
            {
                Application.Current.ShowNotMainProgressDialogTask(async () =>
                {
                    for (int i = 0; i < lisSerialPortIndex.Count; i++)
                    {
                        try
                        {
                            // Setting these before the request is sent lets the reader's first
                            // reply go to this port's channel and row.
                            serialPortIndex = lisSerialPortIndex[i];
                            CloudSerialDevice = list.Find((tx) => tx.SerialPortIndex == serialPortIndex);
                            RemoteType remoteType = RemoteType.SerialDevice;
                            if (deviceViewModel.IsOldDevice == 1)
                            {
                                remoteType = RemoteType.TcpSerialDevice;
                            }

                            // New linkTask per port, so a result left over from the previous port
                            // is not reused.
                            linkTask = new TaskCompletionSource<int>();
                            if (deviceViewModel.IsOldDevice == 1)
                            {
                                // Passes the port index as the second argument; the bool result
                                // decides how the reader judges the next reply.
                                var pollingStatus = await rpcDeviceManager.GetEditDevicePollingStatus(deviceViewModel.DeviceId, serialPortIndex);
                                isPausePollingStatus = pollingStatus;
                            }

                            await channelRequest[serialPortIndex].WriteAsync(new AddSingleVsPortChannelRequest
                            {
                                Type = AddSingleVsPortChannelRequestType.LinkRemote,
                                Param = Any.Pack(new MqttClient2VsPortChannelRequest
                                {
                                    Sn = DeviceViewModel.DeviceId,
                                    RemoteType = remoteType,
                                    PortName = portName[serialPortIndex]
                                }),
                                Index = serialPortIndex
                            });
                            // Holds the loop until the reader settles linkTask. A faulted task
                            // throws here and lands in the catch below.
                            await linkTask.Task;
                        }
                        catch (Exception ex)
                        {
                            logger.Error("load failed.", ex, "CloudSerialDeviceTransparentNewWindow_CreateRootDialog");
                        }
                    }
                }, owner, null, "CloudSerialDeviceTransparentNewWindow_CreateRootDialog", null, null, null, true, true,
                false);
            });
        }
        /// <summary>
        /// 租期确认线程-耗时操作
        /// </summary>
        /// <returns></returns>
        private async Task RenewalTimer()
        {
            // Times are in Unix milliseconds, matching the period constant. A query happens once
            // RENEWAL_PERIOD / 2 ms have passed, and the loop itself wakes every RENEWAL_PERIOD / 2 ms.
            long timeTick = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            int renewal_period = RENEWAL_PERIOD / 2;
            // Ends when Closing, Stop or the lease handler cancels cts; cancelling ctsTimer does
            // not end this loop.
            while (!cts.IsCancellationRequested)
            {
                try
                {
                    if (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - timeTick >= renewal_period)
                    {
                        var polling = await rpcDeviceManager.GetDevicePollingStatus(deviceViewModel.DeviceId);
                        // A polling status of 1 means the lease has paused. Every listed port is
                        // stopped here, and the timer's own token is cancelled.
                        if (polling.PollingStatus == 1)// 设备租户暂停 未续租时
                        {
                            foreach (var SerialPortIndex in lisSerialPortIndex)
                            {
                                // For IsOldDevice == 1, which is the only case that starts this
                                // loop, Stop cancels cts once its unlink is sent, so this loop
                                // exits on its next check.
                                Stop(SerialPortIndex);
                            }
                            ctsTimer?.Cancel();
                        }
                        timeTick = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                    }
                }
                catch (Exception)
                {
                    // A failed query resets the clock, so the next query waits a full half period;
                    // the loop keeps running.
                    timeTick = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();// 后台线程异常
                }

                await Task.Delay(RENEWAL_PERIOD / 2);
            }

        }
        /// <summary>
        /// Runs in two passes. The first cancels the close, unlinks in a dialog, then calls
        /// owner.Close() on the UI thread; that raises Closing again, and with isClosed now true
        /// the close proceeds.
        /// </summary>
        private void Closing(object e)
        {
            if (e is CancelEventArgs i)
            {
                // Cancelled before unlinking, so reader loops exit on their next reply instead of
                // handling it.
                cts.Cancel();
                if (!isClosed)
                {
                    // Keeps the window open until the unlink dialog has finished.
                    i.Cancel = true;
                    RemoteType remoteType = RemoteType.SerialDevice;
                    if (deviceViewModel.IsOldDevice == 1)
                    {
                        remoteType = RemoteType.TcpSerialDevice;
                    }
                    Application.Current.ShowNotMainProgressDialogTask(async () =>
                    {
                        foreach (var SerialPortIndex in lisSerialPortIndex)
                        {
                            var CloudSerialDevice = list.Find((tx) => tx.SerialPortIndex == SerialPortIndex);
                            // Only ports still linked get an UnlinkRemote, each after a 1 s pause.
                            // With two linked ports the dialog waits at least 2 s.
                            if (CloudSerialDevice.IsChannaled)
                            {
                                await Task.Delay(1000);
                                await channelRequest[SerialPortIndex].WriteAsync(new AddSingleVsPortChannelRequest
                                {
                                    Type = AddSingleVsPortChannelRequestType.UnlinkRemote,
                                    Param = Any.Pack(new MqttClient2VsPortChannelRequest
                                    {
                                        Sn = DeviceViewModel.DeviceId,
                                        RemoteType = remoteType,
                                        PortName = portName[SerialPortIndex]
                                    }),

                                    Index = SerialPortIndex
                                });
                                CloudSerialDevice.IsChannaled = false;
                            }
                        }

                        if (deviceViewModel.IsOldDevice == 1)
                        {
                            // Passes 1 as the second argument for old devices, as Stop and the
                            // lease handler do.
                            await rpcDeviceManager.GetEditDevicePollingStatus(deviceViewModel.DeviceId, 1);
                            cts?.Cancel();
                        }
                        isClosed = true;
                    }, owner, null, "CloudSerialDeviceTransparentNewWindow_CreateRootDialog",
                        null, null, null, true, true, false, null,
                        () => Application.Current.Invoke(() => owner.Close()));
                }
            }
        }

        /// <summary>
        /// Unlinks one port in a progress dialog. The completion callback marks its row interrupted
        /// and rebuilds DataList, and for old devices cts is cancelled, which ends the reader and
        /// renewal loops.
        /// </summary>
        private void Stop(int serialPortIndex)
        {
            RemoteType remoteType = RemoteType.SerialDevice;
            if (deviceViewModel.IsOldDevice == 1)
            {
                remoteType = RemoteType.TcpSerialDevice;
            }
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                await channelRequest[serialPortIndex].WriteAsync(new AddSingleVsPortChannelRequest
                {
                    Type = AddSingleVsPortChannelRequestType.UnlinkRemote,
                    Param = Any.Pack(new MqttClient2VsPortChannelRequest
                    {
                        Sn = DeviceViewModel.DeviceId,
                        RemoteType = remoteType,
                        PortName = portName[serialPortIndex]
                    }),
                    Index = serialPortIndex
                });
                if (deviceViewModel.IsOldDevice == 1)
                {
                    await rpcDeviceManager.GetEditDevicePollingStatus(deviceViewModel.DeviceId, 1);
                    cts?.Cancel();
                }
            }, owner, null, "CloudSerialDeviceTransparentNewWindow_CreateRootDialog",
                null, null, null, true, true, false, null,
                () =>
                {
                    // Runs after the dialog task; it looks the row up by serial port index.
                    EngrossStatus = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                        "Cloud_Device_Serial_Transparent_Channel_Interrupted");
                    var CloudSerialDevice = list.Find((tx) => tx.SerialPortIndex == serialPortIndex);
                    CloudSerialDevice.UpdateDengross(EngrossStatus);
                    CloudSerialDevice.IsChannaled = false;
                    DataList = new CloudSerialDeviceBindingList(list);
                });
        }
        /// <summary>
        /// Restarts one port: a fresh cts, a reader that handles exactly one reply and exits
        /// through the break, then ReLinkCore sends LinkRemote and waits on the linkTask this
        /// reader settles.
        /// </summary>
        private void Start(int serialPortIndex)
        {
            // The new source lets this reader, and any loop that reads the field, run again after
            // an earlier cancel.
            cts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                // The reader for this port is started before ReLinkCore writes the request, so the
                // reply has a listener.
                while (await cmdReader[serialPortIndex].WaitToReadAsync() && !cts.IsCancellationRequested)
                {
                    var res = await cmdReader[serialPortIndex].ReadAsync();
                    var CloudSerialDevice = list.Find((tx) => tx.SerialPortIndex == serialPortIndex);
                    if (res.Type == SingleChannelRequest.Types.Type.Error)
                    {
                        CloudSerialDevice.IsChannaled = false;
                        EngrossStatus = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                            "Cloud_Device_Serial_Transparent_Channel_Interrupted");
                        linkTask.TrySetException(new Exception("Start failed!"));
                    }
                    else if (deviceViewModel.IsOldDevice == 1)
                    {
                        if (!isPausePollingStatus)
                        {
                            EngrossStatus = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                                "Cloud_Device_Serial_Transparent_Channel_Interrupted");
                            CloudSerialDevice.IsChannaled = false;
                            linkTask.TrySetException(new Exception("Start failed!"));
                        }
                        else if (res.Type == SingleChannelRequest.Types.Type.Start)
                        {
                            if (isPausePollingStatus)
                            {
                                ctsTimer = new CancellationTokenSource();
                                renewalTimer = Task.Factory.StartNew(RenewalTimer, TaskCreationOptions.LongRunning);
                            }

                            isPausePollingStatus = false;
                            EngrossStatus = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                                "Cloud_Device_Serial_Transparent_Channel_Transmitted");
                            CloudSerialDevice.IsChannaled = true;
                            linkTask.TrySetResult(SingleChannelRequest.Types.Type.Start);
                        }
                    }
                    else if (res.Type == SingleChannelRequest.Types.Type.Start)
                    {
                        EngrossStatus = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                            "Cloud_Device_Serial_Transparent_Channel_Transmitted");
                        CloudSerialDevice.IsChannaled = true;
                        linkTask.TrySetResult(SingleChannelRequest.Types.Type.Start);
                    }

                    // Runs for every reply, so a type that matches none of the branches reapplies
                    // whatever EngrossStatus last held.
                    CloudSerialDevice.UpdateDengross(EngrossStatus);
                    DataList = new CloudSerialDeviceBindingList(list);
                    // One reply per Start call; a later restart starts a new reader.
                    break;
                }
            });
            ReLinkCore(serialPortIndex);
        }
        private void Monitoring(object obj)
        {
            if (!HasSelectedRow)
            {
                return;
            }

            // The monitoring window receives the row's port name and the device id.
            var item = DataList[DataSelectedIndex];
            ApplicationExtensions.OpenNewWindow<DataMonitoringWindow, DataMonitoringWindowViewModel>(
                 Application.Current, null, new Autofac.Core.Parameter[]
                 {
                     new NamedParameter("comName", item.PortName),
                     new NamedParameter("deviceName", deviceViewModel.DeviceId)
                 });
        }

        /// <summary>
        /// Applies IO channel change events to matching rows: a row matches when the event names
        /// its port, or names the device id, in which case every row matches.
        /// </summary>
        private void OnServiceEvent(ServiceEventArgs e)
        {
            var od = e.OriginalData.Unpack<IoChannelChangedOriginalData>();

            // The Count() call enumerates the result of ForEach; the number itself is discarded.
            _ = dataList?.Where(i => od.PortNames.List.Contains(i.PortName) || od.PortNames.List.Contains(deviceViewModel.DeviceId))
                .ForEach(i =>
                {
                    var ty = (IoChannelChangedOriginalDataType)od.Type;
                    // Each flag set in od.Type is passed to UpdateStatus separately, so an event
                    // with two flags set updates the row twice. Enum.HasFlag is true for any
                    // zero-valued member, so such a member, if defined, is passed every time.
                    foreach (IoChannelChangedOriginalDataType type in Enum.GetValues(typeof(IoChannelChangedOriginalDataType)))
                    {
                        if (ty.HasFlag(type))
                        {
                            i.UpdateStatus(type, od);
                            // Device status 0 also overrides the row's status text with the
                            // interrupted text.
                            if (type == IoChannelChangedOriginalDataType.DeviceStatusChanged && od.NewData.DeviceStatus == 0)
                            {
                                i.Dengross = ApplicationExtensions.FindResourceSafe<string>(Application.Current,
                                    "Cloud_Device_Serial_Transparent_Channel_Interrupted");
                            }
                        }
                    }
                })
                .Count();

        }
        /// <summary>
        /// Copies per-port counters from the event, keyed by port name; a port absent from the
        /// event is reset to zero rather than left unchanged.
        /// </summary>
        private void OnServiceEventCounter(ServiceEventArgs e)
        {
            var od = e.OriginalData.Unpack<CounterCurrentOriginalData>();

            _ = dataList?.ForEach(i =>
            {
                if (od.Data.TryGetValue(i.PortName, out CounterData counterData))
                {
                    i.SerialReceived = counterData.SerialReceived;
                    i.NetReceived = counterData.NetReceived;
                }
                else
                {
                    i.SerialReceived = 0L;
                    i.NetReceived = 0L;
                }
            }).Count();
        }
        /// <summary>
        /// Handles lease change events: a renewal is ignored, while a lapse unlinks every linked
        /// port and marks all rows interrupted.
        /// </summary>
        private void OnServiceEventChangeRenewal(ServiceEventArgs e)
        {
            var od = e.OriginalData.Unpack<ChangeDevRenewalData>();

            if (dataList != null)
            {
                // True means the lease was renewed, so the links are kept.
                if (od.RenewalStatus)//设备续租时
                {
                    return;
                }
                RemoteType remoteType = RemoteType.SerialDevice;
                if (deviceViewModel.IsOldDevice == 1)
                {
                    remoteType = RemoteType.TcpSerialDevice;
                }
                // The completion callback sets every row to interrupted and not linked, including
                // rows that were never linked.
                Application.Current.ShowNotMainProgressDialogTask(async () =>
                {
                    foreach (var SerialPortIndex in lisSerialPortIndex)
                    {
                        var CloudSerialDevice = list.Find((tx) => tx.SerialPortIndex == SerialPortIndex);

                        if (CloudSerialDevice.IsChannaled)
                        {
                            await Task.Delay(1000);
                            // The row is marked unlinked before the request is written, unlike in
                            // Closing, where it is marked afterwards.
                            CloudSerialDevice.IsChannaled = false;
                            await channelRequest[SerialPortIndex].WriteAsync(new AddSingleVsPortChannelRequest
                            {
                                Type = AddSingleVsPortChannelRequestType.UnlinkRemote,
                                Param = Any.Pack(new MqttClient2VsPortChannelRequest
                                {
                                    Sn = DeviceViewModel.DeviceId,
                                    RemoteType = remoteType,
                                    PortName = portName[SerialPortIndex]
                                }),
                                Index = SerialPortIndex
                            });
                        }


                    }
                    if (deviceViewModel.IsOldDevice == 1)
                    {
                        await rpcDeviceManager.GetEditDevicePollingStatus(deviceViewModel.DeviceId, 1);
                        cts?.Cancel();
                    }
                }, owner, null, "CloudSerialDeviceTransparentNewWindow_CreateRootDialog",
                        null, null, null, true, true, false, null,
                        () => { _ = dataList?.ForEach(i => { i.Dengross = ApplicationExtensions.FindResourceSafe<string>(Application.Current, "Cloud_Device_Serial_Transparent_Channel_Interrupted"); i.IsChannaled = false; }).Count(); });
            }
        }

        /// <summary>
        /// Sends one LinkRemote for the given port in a progress dialog and waits for a reader,
        /// such as the one Start begins, to settle linkTask.
        /// </summary>
        void ReLinkCore(int serialPortIndex = 0)
        {
            RemoteType remoteType = RemoteType.SerialDevice;
            if (deviceViewModel.IsOldDevice == 1)
            {
                remoteType = RemoteType.TcpSerialDevice;
            }
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                linkTask = new TaskCompletionSource<int>();
                if (deviceViewModel.IsOldDevice == 1)
                {
                    // Passes 0 as the second argument here, unlike the port index used in Loaded;
                    // the result feeds the reader's check.
                    var pollingStatus = await rpcDeviceManager.GetEditDevicePollingStatus(deviceViewModel.DeviceId, 0);
                    isPausePollingStatus = pollingStatus;
                }

                await channelRequest[serialPortIndex].WriteAsync(new AddSingleVsPortChannelRequest
                {
                    Type = AddSingleVsPortChannelRequestType.LinkRemote,
                    Param = Any.Pack(new MqttClient2VsPortChannelRequest
                    {
                        Sn = DeviceViewModel.DeviceId,
                        RemoteType = remoteType,
                        PortName = portName[serialPortIndex]
                    }),
                    Index = serialPortIndex
                });
                // Waits for the reader to settle linkTask; a faulted task surfaces as an exception
                // inside the dialog task.
                await linkTask.Task;
                // Keeps the dialog up for another 2 s after the reply.
                await Task.Delay(2000);
            }, owner, null, "CloudSerialDeviceTransparentNewWindow_CreateRootDialog", null, null, null, false, true);
        }

        /// <summary>
        /// Asks the cloud command client to reset the counters of the selected row's port.
        /// </summary>
        void ResetCounter(object obj)
        {
            if (!HasSelectedRow)
            {
                return;
            }

            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                // This local list shadows the field of the same name and holds only the selected
                // port name.
                var list = new ListOfStrings();
                list.List.Add(dataList[dataSelectedIndex].PortName);

                await rpcClientManager.GetCloudDeviceCommandClient()
                    .ResetCounter(new ResetCounterRequest { Names = list }, CancellationTokenSourceExtension.CreateDelayToken(default(TimeSpan?)))
                .Ok();
            }, owner, null, "CloudSerialDeviceTransparentNewWindow_CreateRootDialog", null, null, null, true, true, false);
        }

        /// <summary>
        /// The row commands act on DataList[DataSelectedIndex]. The grid's selection is -1 when
        /// nothing is selected, and again each time DataList is replaced (the reader loop does that
        /// on every channel reply), and a right click outside the rows clears it.
        /// </summary>
        private bool HasSelectedRow => dataList != null && dataSelectedIndex >= 0 && dataSelectedIndex < dataList.Count;

        void BtnExit(object obj)
        {
            if (!HasSelectedRow)
            {
                return;
            }

            // Maps the row to its serial port index: with lisSerialPortIndex {0, 3}, row 1 stops
            // port 3.
            var index = DataList[DataSelectedIndex].SerialPortIndex;
            Stop(index);
        }

        void BtnRestart(object obj)
        {
            if (!HasSelectedRow)
            {
                return;
            }

            // Same row-to-index mapping as BtnExit, then starts a fresh reader and relinks that
            // one port.
            var index = DataList[DataSelectedIndex].SerialPortIndex;
            Start(index);
        }

        void SelectionChanged(object obj)
        {
            if (!HasSelectedRow)
            {
                return;
            }

            var index = DataList[DataSelectedIndex].DengrossStatus;
            // DengrossStatus 0 shows Restart and hides Reset, and 1 does the opposite; any other
            // value leaves both as they were.
            switch (index)
            {
                case 0:
                    IsShowRestart = Visibility.Visible;
                    IsShowReset = Visibility.Collapsed;
                    break;
                case 1:
                    IsShowRestart = Visibility.Collapsed;
                    IsShowReset = Visibility.Visible;
                    break;

                default:
                    break;
            }
        }


        #region IDisposable Support
        /// <summary>
        /// Runs once per instance: disposedValue guards the cleanup, while the base Dispose is
        /// called every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    serviceEvent.Unsubscribe(OnServiceEvent);
                    serviceEvent.Unsubscribe(OnServiceEventCounter);
                    serviceEvent.Unsubscribe(OnServiceEventChangeRenewal);
                    foreach (var SerialPortIndex in lisSerialPortIndex)
                    {
                        // Sends DeletePort for each listed port and blocks until the write
                        // finishes.
                        channelRequest[SerialPortIndex].WriteAsync(new AddSingleVsPortChannelRequest
                        {
                            Type = AddSingleVsPortChannelRequestType.DeletePort,
                            Index = SerialPortIndex
                        }).GetAwaiter().GetResult();
                        // Cancels the per-port completion source, so anyone awaiting it sees
                        // cancellation instead of hanging.
                        respone[SerialPortIndex].TrySetCanceled();
                    }

                }

            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
