/*
 * Backs a WPF dialog with two tabs for creating cloud-backed virtual serial ports: tab 0 lists
 * devices and tab 1 lists device groups, each loaded a page at a time over RPC and joined with the
 * virtual ports that already exist, so rows that already have a port show its name and are
 * disabled. Selecting a device asks the server for its serial port count, and that count switches
 * ConfirmText between a single-port confirm and a multi-port selection step; Confirm reads the
 * text to pick its path. Confirm validates input and runs server checks, then either adds plain
 * channels and closes the owner window or opens transparent serial channels and hands the
 * per-channel arrays to a follow-up window. Service events for I/O channel and device changes
 * update matching device rows in place until Dispose unsubscribes.
 */
using UICore.Abstractions;
using UICore.Rpc;
using UICore.VsPortIO;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;
using Autofac;
using Autofac.Core;
using Common;
using Common.Events;
using Common.Exceptions;
using Common.Models;
using Common.Models.APIResult;
using Common.Rpc;
using Common.Rpc.Grpc.Common;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Common.Utils;
using MahApps.Metro.Controls;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using UICore;
using UICore.Views;
using UICore.Wpf;
using UICore.Wpf.Controls;
using UICore.Wpf.Utils;

namespace UICore.ViewModels
{
    public class CloudCreateViewModel : BaseViewModel
    {
        /// <summary>
        /// Shown in the PortName column for rows with no virtual port; Confirm treats any other
        /// value as meaning the row already has a port and refuses to create another.
        /// </summary>
        private const string DEFAULT_PLACE_HOLDER = "--";

        /// <summary>
        /// Window that owns every message box and child dialog opened here, and that Confirm closes
        /// with DialogResult true after a creation that needs no transparent step.
        /// </summary>
        private readonly Window owner;
        private readonly IRpcDeviceManager rpcDeviceManager;
        private readonly RpcClientManager rpcClientManager;
        private readonly RpcVsPortCloudManager rpcVsPortCloudManager;
        private readonly ServiceEvent serviceEvent;
        public bool IsRowEnabled { get; set; } = true;

        /// <summary>
        /// Per-channel slots indexed by the device's serial channel index, 0 to 7; request, respone
        /// and cmdReader are filled together from one AddSerialDeviceChannel result. Confirm
        /// replaces all of these arrays on every call, so the transparent window receives arrays
        /// that hold only the current run's channels.
        /// </summary>
        private RpcVsPortCloudManager.SingleChannelWriter[] request = new RpcVsPortCloudManager.SingleChannelWriter[8];
        private TaskCompletionSource<int>[] respone = new TaskCompletionSource<int>[8];
        private VsPortRpcModel[] vsPortRpc = new VsPortRpcModel[8];
        private ChannelReader<SingleChannelArgs>[] cmdReader = new ChannelReader<SingleChannelArgs>[8];
        /// <summary>
        /// Virtual COM port name for each channel slot; a slot stays null when that channel was not
        /// opened.
        /// </summary>
        private string[] portName = new string[8];
        /// <summary>
        /// Channel indexes actually opened in this run, in loop order, e.g. [0, 2] when channels 0
        /// and 2 were selected; passed to the transparent window together with the arrays.
        /// </summary>
        private List<int> lisSerialPortIndex = new List<int>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public CloudCreateViewModel(Window owner,
            IRpcDeviceManager rpcDeviceManager,
            RpcClientManager rpcClientManager,
            RpcVsPortCloudManager rpcVsPortCloudManager,
            IEventAggregator eventAggregator)
        {
            // All four dependencies are required; a null argument fails construction at once
            // instead of on first use.
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.rpcDeviceManager = rpcDeviceManager ?? throw new ArgumentNullException(nameof(rpcDeviceManager));
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.rpcVsPortCloudManager = rpcVsPortCloudManager ?? throw new ArgumentNullException(nameof(rpcVsPortCloudManager));

            this.serviceEvent = eventAggregator
            .GetEvent<ServiceEvent>();
            // Receives only IoChannelChanged and DeviceChanged events, on a background thread, so
            // OnServiceEvent cannot assume it runs on the UI thread. The false argument means the
            // aggregator does not keep this view model alive, and Dispose removes the subscription
            // explicitly.
            this.serviceEvent
              .Subscribe(OnServiceEvent, ThreadOption.BackgroundThread, false,
                x => x.EventType == ServiceEventType.IoChannelChanged ||
                x.EventType == ServiceEventType.DeviceChanged);
            // Both tab pagers are created once with the same argument and are readonly; loads only
            // change their TotalCount and page position.
            serial2DevicePager = new PagerViewMode(5);
            serial2GroupPager = new PagerViewMode(5);
            this.serial2DevicePortNum = 0;
        }

        /// <summary>
        /// 0 selects the device tab and 1 the group tab; LoadCore and Confirm branch on this value
        /// and do nothing for any other.
        /// </summary>
        private int currentPanelIndex;

        public int CurrentPanelIndex
        {
            get { return this.currentPanelIndex; }
            set { SetProperty(ref this.currentPanelIndex, value); }
        }

        #region Message
        private string errorMessage;
        public string ErrorMessage
        {
            get { return this.errorMessage; }
            set { this.SetProperty(ref this.errorMessage, value); }
        }

        private string confirmText;
        public string ConfirmText
        {
            get { return this.confirmText; }
            set { this.SetProperty(ref this.confirmText, value); }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Each read of a command property builds a new AnotherCommandImplementation around the
        /// handler, so a binding that reads it once keeps that instance.
        /// </summary>
        public ICommand LoadedCommand
        {
            get
            {
                return new AnotherCommandImplementation(Loaded);
            }
        }

        public ICommand TabSelectedChangedCommand
        {
            get
            {
                return new AnotherCommandImplementation(TabSelectedChanged);
            }
        }

        public ICommand ConfirmCommand
        {
            get
            {
                return new AnotherCommandImplementation(Confirm);
            }
        }

        #endregion

        private void Loaded(object e)
        {
            LoadCore();
        }

        private void TabSelectedChanged(object e)
        {
            // SelectionChanged is a bubbling routed event, so selection changes in a nested list
            // or combo box also arrive here; only those raised by a TabControl trigger a reload.
            // The argument has to be a RoutedEventArgs for the cast to succeed.
            if (((RoutedEventArgs)e).OriginalSource is System.Windows.Controls.TabControl)
            {
                LoadCore();
            }
        }

        private void Confirm(object e)
        {
            // Clears the previous attempt's error text before anything else runs.
            ClearError();
            if (this.currentPanelIndex == 0)
            {
                // device is null when no row is selected; deviceName and isOldDevice are captured
                // here, before the background task, with isOldDevice falling back to 0.
                var device = serial2DeviceSelectedIndex >= 0 ? serial2DeviceList[serial2DeviceSelectedIndex] : null;
                var deviceName = device?.DeviceName;
                string sn;
                int isOldDevice = device?.IsOldDevice ?? 0;

                // Fresh arrays for every confirmation, so slots from an earlier run, or arrays
                // already handed to a transparent window, are never written again.
                request = new RpcVsPortCloudManager.SingleChannelWriter[8];
                respone = new TaskCompletionSource<int>[8];
                cmdReader = new ChannelReader<SingleChannelArgs>[8];
                vsPortRpc = new VsPortRpcModel[8];
                lisSerialPortIndex = new List<int>();
                portName = new string[8];

                // ConfirmText equals the Btn_Confirm resource after LoadCore or when the selected
                // device reported fewer than two serial ports; otherwise it holds the multi-port
                // title and the else branch lets the user pick channels first. E.g. a port count
                // of 1 takes this branch, a count of 4 takes the other.
                if (confirmText == Application.Current.FindResourceSafe<string>("Btn_Confirm"))
                {
                    try
                    {
                        // VerifySerialDevice throws when the port text is empty or no device row
                        // is selected; its message is shown in a message box and nothing is
                        // created.
                        this.VerifySerialDevice();
                    }
                    catch (Exception ex)
                    {
                        Application.Current.ShowWindowsMessageBox(owner, ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // The index is 0 or more here because VerifySerialDevice passed.
                    var selected = serial2DeviceList[serial2DeviceSelectedIndex];
                    // A row whose PortName is not the placeholder already has one or more virtual
                    // ports, so a second creation is refused.
                    if (selected.PortName != DEFAULT_PLACE_HOLDER)
                    {
                        Application.Current.ShowWindowsMessageBox(owner, Application.Current.FindResourceSafe<string>("Cloud_Device_Already_CreateCom"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }
                    // The work lambda runs under a progress dialog; exCallback turns any exception
                    // thrown inside it, including the registration and template failures below,
                    // into ErrorMessage.
                    Application.Current.ShowNotMainProgressDialogTask(
                        async () =>
                        {
                            // Server checks run in a fixed order, registration first and template
                            // second, each ending the task with a localized exception before any
                            // channel is touched.
                            sn = serial2DeviceList[serial2DeviceSelectedIndex].DeviceId;
                            if (!await rpcDeviceManager.CheckDeviceRegister(sn))
                            {
                                throw new Exception(Application.Current.FindResourceSafe<string>("Cloud_Create_Not_Found"));
                            }
                            if (!await rpcDeviceManager.CheckDeviceHasTemplate(sn))
                            {
                                throw new Exception(Application.Current.FindResourceSafe<string>("Cloud_Create_No_Template"));
                            }
                            // Reset before the question so completeCallback sees only this run's
                            // answer; it becomes true only on Yes.
                            isSuspendYes = false;
                            // Devices not already on the transparent protocol get a Yes/No/Cancel
                            // prompt: Yes opens a transparent serial channel, No adds a plain
                            // channel, Cancel creates nothing.
                            if (!await rpcDeviceManager.CheckIsTransProtocol(sn))
                            {
                                var res = Application.Current.ShowWindowsYesNoCancel(owner, Application.Current.FindResourceSafe<string>("Cloud_Device_Serial_Transparent_Confirm"), deviceName);
                                if (res == MessageBoxResult.Yes)
                                {
                                    isSuspendYes = true;
                                    // IsOldDevice == 1 opens channel 0 with the TCP serial remote
                                    // type; any other value uses the plain serial type.
                                    if (isOldDevice == 1)
                                    {
                                        (request[0], respone[0], cmdReader[0]) = await rpcVsPortCloudManager.AddSerialDeviceChannel(serial2DeviceSelectedSerialPort, Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceId, 0, RemoteType.TcpSerialDevice);
                                    }
                                    else
                                    {
                                        (request[0], respone[0], cmdReader[0]) = await rpcVsPortCloudManager.AddSerialDeviceChannel(serial2DeviceSelectedSerialPort, Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceId, 0, RemoteType.SerialDevice);
                                    }
                                    // Channel 0's virtual port data is fetched after the channel
                                    // exists, then the index and port name are recorded for the
                                    // transparent window.
                                    vsPortRpc[0] = await rpcVsPortCloudManager.GetSingelVsPort(0);
                                    this.isCheckSingelVsPortCreated = true;
                                    this.defaultPortName = serial2DeviceSelectedSerialPort;
                                    lisSerialPortIndex.Add(0);
                                    portName[0] = serial2DeviceSelectedSerialPort;
                                }
                                else if (res == MessageBoxResult.No)
                                {
                                    var id = Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceId;
                                    var com = serial2DeviceSelectedSerialPort;
                                    // An empty remark falls back to the device name, e.g. remark
                                    // "" on device "Pump" gives "Pump".
                                    string remark = string.IsNullOrEmpty(serial2DeviceRemark) ? Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceName : serial2DeviceRemark;
                                    await rpcVsPortCloudManager.AddUnSerialDeviceChannel(com, remark, id, 0);
                                }
                                else
                                {
                                    // Cancel returns with isSuspendYes still false and no channel
                                    // created.
                                    return;
                                }
                            }
                            else
                            {
                                // Devices already using the transparent protocol skip the prompt
                                // and get a plain channel at index 0.
                                var id = Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceId;
                                var name = serial2DeviceSelectedSerialPort;
                                string remark = string.IsNullOrEmpty(serial2DeviceRemark) ? Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceName : serial2DeviceRemark;
                                await rpcVsPortCloudManager.AddUnSerialDeviceChannel(name, remark, id, 0);
                            }
                        },
                        owner,
                         () => Task.FromResult(true),
                        uniqueKey: "CloudCreateWindow_CreateRootDialog",

                        exCallback: (ex, msg) =>
                        {
                            // The task's failure is shown in the dialog's error text rather than
                            // in a message box.
                            ErrorMessage = Exceptions.GetErrorMessage(ex);
                        },
                        canClose: false,
                        completeCallback: () =>
                        {
                            // isSuspendYes is written inside the task and read here, so the
                            // transparent window is opened only after the Yes path has set it.
                            if (isSuspendYes)
                            {
                                // Hands the per-channel arrays and the selected row to the
                                // transparent window; Autofac NamedParameter matches by
                                // constructor parameter name, so these strings have to match the
                                // parameter names of CloudSerialDeviceTransparentNewViewModel.
                                var newRes = Application.Current.OpenNewWindowDialog<UICore.Views.CloudSerialDeviceTransparentNewWindow, CloudSerialDeviceTransparentNewViewModel>("DIALOG2_SHOW", out var win2, owner, null,
                                    new NamedParameter("request", request),
                                    new NamedParameter("respone", respone),
                                    new NamedParameter("deviceVM", Serial2DeviceList[Serial2DeviceSelectedIndex]),
                                    new NamedParameter("portName", portName),
                                    new NamedParameter("vsPortRpc", vsPortRpc),
                                    new NamedParameter("cmdReader", cmdReader),
                                    new NamedParameter("lisSerialPortIndex", lisSerialPortIndex),
                                    new NamedParameter("remark", string.IsNullOrEmpty(serial2DeviceRemark) ? Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceName : serial2DeviceRemark)
                                    );
                                // The second element of the returned pair is disposed once
                                // OpenNewWindowDialog returns.
                                newRes.Item2.Dispose();
                            }
                            else
                            {
                                // Setting DialogResult and closing go through the application
                                // dispatcher, because a WPF window may only be used from the
                                // thread that owns it.
                                Application.Current.Invoke(() =>
                                {
                                    owner.DialogResult = true;
                                    owner.Close();
                                }, DispatcherPriority.Normal);
                            }
                        });
                }
                else
                {
                    // Multi-port path: the selection window receives the port count reported for
                    // the device, and nothing happens unless it closes with DialogResult true.
                    var serialSelectResult = Application.Current.OpenNewWindowDialog<CloudSerialSelectWindow, CloudSerialSelectViewModel>("DIALOG2_SHOW", out var win1, owner, null, new NamedParameter("serial2DevicePortNum", serial2DevicePortNum));
                    if (serialSelectResult.Item1.DialogResult == true)
                    {
                        // COM names are handed out from the system list starting at the chosen
                        // port. E.g. coms [COM3, COM4, COM5] with COM4 chosen gives portIndex 1,
                        // so the first selected channel gets COM4 and the next one COM5.
                        var coms = SerialPortExtensions.GetComs();
                        var portIndex = coms.IndexOf(serial2DeviceSelectedSerialPort);
                        try
                        {
                            // Same checks as the single-port path; a failure shows a message box
                            // and stops here.
                            this.VerifySerialDevice();
                        }
                        catch (Exception ex)
                        {
                            Application.Current.ShowWindowsMessageBox(owner, ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return;
                        }
                        Application.Current.ShowNotMainProgressDialogTask(
                            async () =>
                            {
                                sn = serial2DeviceList[serial2DeviceSelectedIndex].DeviceId;
                                if (!await rpcDeviceManager.CheckDeviceRegister(sn))
                                {
                                    throw new Exception(Application.Current.FindResourceSafe<string>("Cloud_Create_Not_Found"));
                                }
                                if (!await rpcDeviceManager.CheckDeviceHasTemplate(sn))
                                {
                                    throw new Exception(Application.Current.FindResourceSafe<string>("Cloud_Create_No_Template"));
                                }
                                // Same reset and same registration, template and protocol checks
                                // as the single-port path.
                                isSuspendYes = false;
                                if (!await rpcDeviceManager.CheckIsTransProtocol(sn))
                                {
                                    var res = Application.Current.ShowWindowsYesNoCancel(owner, Application.Current.FindResourceSafe<string>("Cloud_Device_Serial_Transparent_Confirm"), deviceName);
                                    if (res == MessageBoxResult.Yes)
                                    {
                                        // GlobalHelper.lisSerialSelect is read after the selection
                                        // window has closed; each true entry is a channel to open,
                                        // with the loop index used as the channel index.
                                        for (int index = 0; index < GlobalHelper.lisSerialSelect.Count; index++)
                                        {
                                            if (GlobalHelper.lisSerialSelect[index])
                                            {
                                                // Slots are written at the channel index, not at a
                                                // running count, so for selections [true, false,
                                                // true] slots 0 and 2 are filled and slot 1 stays
                                                // null.
                                                var i = index;
                                                // Each opened channel takes the next COM name and
                                                // advances portIndex; every channel here is opened
                                                // with RemoteType.SerialDevice whatever IsOldDevice
                                                // holds.
                                                var _portName = coms[portIndex++];

                                                (request[i], respone[i], cmdReader[i]) = await rpcVsPortCloudManager.AddSerialDeviceChannel(_portName, Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceId, index, RemoteType.SerialDevice);
                                                vsPortRpc[index] = await rpcVsPortCloudManager.GetSingelVsPort(index);
                                                this.defaultPortName = serial2DeviceSelectedSerialPort;
                                                lisSerialPortIndex.Add(index);
                                                portName[index] = _portName;
                                            }
                                        }
                                        // Set only after the loop has opened every selected
                                        // channel; if one of them throws, the flag stays false.
                                        isSuspendYes = true;
                                    }
                                    else if (res == MessageBoxResult.No)
                                    {
                                        for (int index = 0; index < GlobalHelper.lisSerialSelect.Count; index++)
                                        {
                                            if (GlobalHelper.lisSerialSelect[index])
                                            {
                                                var i = index;
                                                var com = coms[portIndex++];
                                                var id = Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceId;
                                                string remark = string.IsNullOrEmpty(serial2DeviceRemark) ? Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceName : serial2DeviceRemark;
                                                // Remarks for channels after the first get a 1-based
                                                // suffix: remark "Pump" at channel index 2 becomes
                                                // "Pump(3)", while channel 0 keeps "Pump".
                                                await rpcVsPortCloudManager.AddUnSerialDeviceChannel(com, i > 0 ? $"{remark}({i + 1})" : remark, id, index);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                                else
                                {
                                    // Transparent-protocol devices get plain channels for every
                                    // selected index, with the same port assignment and remark
                                    // suffixes.
                                    for (int index = 0; index < GlobalHelper.lisSerialSelect.Count; index++)
                                    {
                                        if (GlobalHelper.lisSerialSelect[index])
                                        {
                                            var i = index;
                                            var com = coms[portIndex++];
                                            var id = Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceId;
                                            string remark = string.IsNullOrEmpty(serial2DeviceRemark) ? Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceName : serial2DeviceRemark;
                                            await rpcVsPortCloudManager.AddUnSerialDeviceChannel(com, i > 0 ? $"{remark}({i + 1})" : remark, id, index);
                                        }
                                    }
                                }
                            },
                            owner,
                            () => Task.FromResult(true),
                            uniqueKey: "CloudCreateWindow_CreateRootDialog",

                            exCallback: (ex, msg) =>
                            {
                                ErrorMessage = Exceptions.GetErrorMessage(ex);
                            },
                            canClose: false,
                            completeCallback: () =>
                            {
                                // Same hand-off as the single-port path, except that
                                // lisSerialPortIndex can now list several channels.
                                if (isSuspendYes)
                                {
                                    var newRes = Application.Current.OpenNewWindowDialog<UICore.Views.CloudSerialDeviceTransparentNewWindow, CloudSerialDeviceTransparentNewViewModel>("DIALOG2_SHOW", out var win2, owner, null,
                                        new NamedParameter("request", request),
                                        new NamedParameter("respone", respone),
                                        new NamedParameter("deviceVM", Serial2DeviceList[Serial2DeviceSelectedIndex]),
                                        new NamedParameter("portName", portName),
                                        new NamedParameter("vsPortRpc", vsPortRpc),
                                        new NamedParameter("cmdReader", cmdReader),
                                        new NamedParameter("lisSerialPortIndex", lisSerialPortIndex),
                                        new NamedParameter("remark", string.IsNullOrEmpty(serial2DeviceRemark) ? Serial2DeviceList[Serial2DeviceSelectedIndex].DeviceName : serial2DeviceRemark)
                                        );
                                    newRes.Item2.Dispose();
                                }
                                else
                                {
                                    Application.Current.Invoke(() =>
                                    {
                                        owner.DialogResult = true;
                                        owner.Close();
                                    }, DispatcherPriority.Normal);
                                }
                            });
                    }
                }

            }
            else if (this.currentPanelIndex == 1)
            {
                // Group tab: a selected group that already shows a port is refused before any
                // server call.
                var selected = serial2GroupSelectedIndex >= 0 ? serial2GroupList[serial2GroupSelectedIndex] : null;
                if (selected != null && selected.PortName != DEFAULT_PLACE_HOLDER)
                {
                    Application.Current.ShowWindowsMessageBox(owner, Application.Current.FindResourceSafe<string>("Cloud_Group_Already_CreateCom"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                Application.Current.ShowNotMainProgressDialogTask(
                async () =>
                {
                    // Builds the group channel from the selected group's virtual device number and
                    // the chosen port; an empty remark falls back to the group name.
                    var vid = serial2GroupList[serial2GroupSelectedIndex].VirtualDeviceNo;
                    var com = serial2GroupSelectedSerialPort;
                    string remark = string.IsNullOrEmpty(serial2GroupRemark) ? Serial2GroupList[Serial2GroupSelectedIndex].Name : serial2GroupRemark;
                    await rpcVsPortCloudManager.AddGroupChannel(com, remark, vid);
                },
                owner,
                () =>
                {
                    // This callback runs VerifyGroup on the UI dispatcher and then reports true;
                    // VerifyGroup checks the port text, the selection and, through
                    // ThrowHelper.CheckConnectExist, the selected group's PortName.
                    Application.Current.Invoke(() =>
                    {
                        VerifyGroup();
                    }, DispatcherPriority.Normal);
                    return Task.FromResult(true);
                },
                uniqueKey: "CloudCreateWindow_CreateRootDialog",

                exCallback: (ex, msg) =>
                {
                    ErrorMessage = Exceptions.GetErrorMessage(ex);
                },
                canClose: false,
                completeCallback: () =>
                {
                    // Group creation has no transparent step, so completion closes the owner with
                    // DialogResult true.
                    Application.Current.Invoke(() =>
                    {
                        owner.DialogResult = true;
                        owner.Close();
                    }, DispatcherPriority.Normal);
                });
            }
        }

        /// <summary>
        /// 加载显示core
        /// </summary>
        private void LoadCore()
        {
            // Loading is started on a thread-pool thread; TotalCount is zeroed first so the pager
            // does not keep the previous query's total.
            Task.Run(() =>
            {
                if (this.currentPanelIndex == 0)
                {
                    serial2DevicePager.TotalCount = 0;
                    Serial2DeviceLoad();
                }
                else if (this.currentPanelIndex == 1)
                {
                    serial2GroupPager.TotalCount = 0;
                    Serial2GroupLoad();
                }
                // Resets Confirm to single-port mode; a later device selection may switch it to
                // the multi-port title.
                ConfirmText = Application.Current.FindResourceSafe<string>("Btn_Confirm");
            });


        }

        private bool VerifySerialDevice()
        {
            // CheckNullOrEmpty fails with a "cannot be empty" message built from the port label
            // with its trailing colon trimmed.
            ThrowHelper.CheckNullOrEmpty(serial2DeviceSelectedSerialPort, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), Application.Current.FindResourceSafe<string>("Local_Create_Port").Trim(':')));
            // The selected index is checked as text against a minimum of 0, so -1, meaning no row,
            // throws with the not-selected message. The method returns true whenever it does not
            // throw.
            ThrowHelper.CheckInt32Min(Serial2DeviceSelectedIndex.ToString(), Application.Current.FindResourceSafe<string>("Cloud_Create_Not_Selected_Device"), 0);
            return true;
        }

        private bool VerifyUnSerialDevice()
        {
            ThrowHelper.CheckNullOrEmpty(serial2DeviceSelectedSerialPort, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), Application.Current.FindResourceSafe<string>("Local_Create_Port").Trim(':')));
            ThrowHelper.CheckInt32Min(Serial2DeviceSelectedIndex.ToString(), Application.Current.FindResourceSafe<string>("Cloud_Create_Not_Selected_Device"), 0);
            return true;
        }

        private bool VerifyGroup()
        {
            // The checks run in this order so the list is indexed only after the index check has
            // passed.
            ThrowHelper.CheckNullOrEmpty(serial2GroupSelectedSerialPort, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), Application.Current.FindResourceSafe<string>("Local_Create_Port").Trim(':')));
            ThrowHelper.CheckInt32Min(serial2GroupSelectedIndex.ToString(), Application.Current.FindResourceSafe<string>("Cloud_Create_Not_Selected_Group"), 0);
            ThrowHelper.CheckConnectExist(Serial2GroupList[Serial2GroupSelectedIndex].PortName, Application.Current.FindResourceSafe<string>("Error_CreateTranGroup_PortExisted"));
            return true;
        }

        private void ClearError()
        {
            ErrorMessage = string.Empty;
        }
        #region Serial2Device

        /// <summary>
        /// Serial port count from LoadDevSP for the last selected device; passed to the channel
        /// selection window.
        /// </summary>
        private int serial2DevicePortNum;
        /// <summary>
        /// Last port accepted by ChangeSerial or used by Confirm; ChangeSerial returns early when
        /// the selection equals it.
        /// </summary>
        private string defaultPortName;

        private string serial2DeviceKeyword;
        /// <summary>
        /// Pager for the device tab; page loads read its CurrentPageIndex and PageSize and write
        /// TotalCount.
        /// </summary>
        private readonly PagerViewMode serial2DevicePager;
        /// <summary>
        /// Page对象
        /// </summary>
        public PagerViewMode Serial2DevicePager
        {
            get { return this.serial2DevicePager; }
        }

        private Serial2DeviceSortableBindingList serial2DeviceList;
        /// <summary>
        /// List对象
        /// </summary>
        public Serial2DeviceSortableBindingList Serial2DeviceList
        {
            get { return this.serial2DeviceList; }
            set { this.SetProperty(ref this.serial2DeviceList, value); }
        }

        /// <summary>
        /// -1 means no row; every device page load resets it to -1, and Confirm, the selection
        /// handler and VerifySerialDevice all treat a negative value as no selection.
        /// </summary>
        private int serial2DeviceSelectedIndex = -1;
        /// <summary>
        /// 选中行索引
        /// </summary>
        public int Serial2DeviceSelectedIndex
        {
            get { return this.serial2DeviceSelectedIndex; }
            set { this.SetProperty(ref this.serial2DeviceSelectedIndex, value); }
        }

        public System.Windows.Media.Brush RowColor { get; set; }

        /// <summary>
        /// 输入Keyword
        /// </summary>
        public string Serial2DeviceKeyword
        {
            get { return this.serial2DeviceKeyword; }
            set
            {
                this.SetProperty(ref this.serial2DeviceKeyword, value);
            }
        }

        /// <summary>
        /// Port chosen in the device tab; Confirm uses it as the first COM name to assign, and
        /// ChangeSerial compares it with defaultPortName.
        /// </summary>
        private string serial2DeviceSelectedSerialPort;
        public string Serial2DeviceSelectedSerialPort
        {
            get { return this.serial2DeviceSelectedSerialPort; }
            set
            {
                this.SetProperty(ref this.serial2DeviceSelectedSerialPort, value);
            }
        }

        /// <summary>
        /// Optional remark; when empty, channels are named after the device.
        /// </summary>
        private string serial2DeviceRemark;
        public string Serial2DeviceRemark
        {
            get { return this.serial2DeviceRemark; }
            set { SetProperty(ref this.serial2DeviceRemark, value); }
        }

        private bool changeSerialShow;
        public bool ChangeSerialShow
        {
            get
            {
                return this.changeSerialShow;
            }
            set
            {
                this.SetProperty(ref this.changeSerialShow, value);
            }
        }

        /// <summary>
        /// Click Search
        /// </summary>
        public ICommand Serial2DeviceSearchCommand
        {
            get
            {
                return new AnotherCommandImplementation(Serial2DeviceSearch);
            }
        }


        /// <summary>
        /// Click Add
        /// </summary>
        public ICommand Serial2DeviceAddCommand
        {
            get
            {
                return new AnotherCommandImplementation(Serial2DeviceAdd);
            }
        }

        /// <summary>
        /// Click Paging按钮
        /// </summary>
        public ICommand LoadSerial2DevicePageCommand
        {
            get
            {
                return new AnotherCommandImplementation(LoadSerial2DevicePage);
            }
        }

        public ICommand ChangeSerialCommand
        {
            get
            {
                return new AnotherCommandImplementation(this.ChangeSerial);
            }
        }

        public ICommand Serial2DeviceSelectionChangedCommand
        {
            get
            {
                return new AnotherCommandImplementation(this.Serial2DeviceSelectionChanged);
            }
        }

        private void Serial2DeviceSearch(object e)
        {
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                // Search reloads the pager's current page with the current keyword.
                await LoadS2DCurrentPageCore(serial2DevicePager.CurrentPageIndex, serial2DevicePager.PageSize, serial2DeviceKeyword);
            }, owner, null, "CloudCreateWindow_CreateRootDialog", saveButtonKey: null, failureButtonKey: null, exCallback: null, canClose: true, isCheckSocketConn: true);
        }

        private void Serial2DeviceAdd(object e)
        {
            // The device list reloads only when the add dialog reports true.
            Application.Current.OpenNewWindowDialog<CloudAddDeviceWindow, CloudAddDeviceViewModel>("DIALOG2_SHOW", out var addRes, owner, null, null);
            if (addRes == true)
            {
                Serial2DeviceLoad();
            }
        }

        private void LoadSerial2DevicePage(object obj)
        {
            // Page requests are expected as LoadPageEventArgs; anything else is ignored.
            var args = obj as LoadPageEventArgs;
            if (args is null)
            {
                return;
            }
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                await LoadS2DCurrentPageCore(args.PageIndex, args.PageSize, serial2DeviceKeyword);
            }, owner, null, "CloudCreateWindow_CreateRootDialog", saveButtonKey: null, failureButtonKey: null, exCallback: null, canClose: true, isCheckSocketConn: true);
            // Marks the page event handled once the load has been started.
            args.Handled = true;
        }

        private void ChangeSerial(object e)
        {
            ClearError();
            // Choosing the same port again does nothing.
            if (this.serial2DeviceSelectedSerialPort == this.defaultPortName)
            {
                return;
            }

            // An empty port throws here, out of the command handler, and defaultPortName keeps its
            // old value.
            ThrowHelper.CheckNullOrEmpty(serial2DeviceSelectedSerialPort, string.Format(Application.Current.FindResourceSafe<string>("Dict_String_Template_CanNot_Empty"), Application.Current.FindResourceSafe<string>("Local_Create_Port").Trim(':')));

            this.defaultPortName = this.serial2DeviceSelectedSerialPort;
        }

        /// <summary>
        /// Written by Serial2DeviceSelectionChanged from the template protocol check.
        /// </summary>
        private bool isDeviceTemplateSerialProtocol;
        /// <summary>
        /// Whether virtual port 0 exists: read from the server on selection when the template uses
        /// the serial protocol, and set true after Confirm opens channel 0.
        /// </summary>
        private bool isCheckSingelVsPortCreated;
        /// <summary>
        /// Shared between Confirm's progress task and its completeCallback; true means transparent
        /// channels were opened and the follow-up window should open.
        /// </summary>
        private bool isSuspendYes;

        private void Serial2DeviceSelectionChanged(object e)
        {
            // Ignores events with no selected row or with an index outside the current list.
            if (serial2DeviceSelectedIndex < 0 || serial2DeviceList.Count <= serial2DeviceSelectedIndex)
            {
                return;
            }

            var deviceVm = serial2DeviceList[serial2DeviceSelectedIndex];

            // Rows that already have a virtual port are disabled; setting IsSelected true and then
            // false leaves the row unselected, with the final assignment always a change from
            // true.
            if (!deviceVm.IsRowEnabled)
            {
                deviceVm.IsSelected = true;
                deviceVm.IsSelected = false;
                return;
            }

            deviceVm.IsSelected = true;

            // Server queries for the selected device run in order: template protocol, then virtual
            // port 0 only when the template uses the serial protocol, then the serial port count.
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                var res1 = await rpcDeviceManager.CheckDeviceTemplateSerialProtocol(deviceVm.DeviceId);

                isDeviceTemplateSerialProtocol = res1;
                if (isDeviceTemplateSerialProtocol)
                {
                    var res2 = await rpcVsPortCloudManager.CheckSingelVsPortCreated(0);
                    isCheckSingelVsPortCreated = res2;
                }
                var res = await rpcDeviceManager.LoadDevSP(deviceVm.DeviceId);
                serial2DevicePortNum = res;
                // Fewer than two ports keeps the single confirm; e.g. 1 gives Btn_Confirm, while 3
                // gives MultiSP_Select_Title, which sends Confirm through the channel selection
                // window.
                if (serial2DevicePortNum < 2)
                {
                    ConfirmText = Application.Current.FindResourceSafe<string>("Btn_Confirm");
                }
                else
                {
                    ConfirmText = Application.Current.FindResourceSafe<string>("MultiSP_Select_Title");
                }
            }, owner, null, "CloudCreateWindow_CreateRootDialog", saveButtonKey: null, failureButtonKey: null, exCallback: null, canClose: true, isCheckSocketConn: true);

        }

        /// <summary>
        /// Serial2DeviceLoad
        /// </summary>
        private void Serial2DeviceLoad()
        {
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                await LoadS2DCurrentPageCore(serial2DevicePager.CurrentPageIndex, serial2DevicePager.PageSize, serial2DeviceKeyword);
            }, owner, null, "CloudCreateWindow_CreateRootDialog", saveButtonKey: null, failureButtonKey: null, exCallback: null, canClose: true, isCheckSocketConn: true);
        }

        private async Task LoadS2DCurrentPageCore(int pageIndex, int pageSize, string keyword)
        {
            // Fetches one page of devices, then all virtual ports for that page's serial numbers
            // in a single query.
            var ownerData = await this.rpcDeviceManager.LoadDevByPage(pageIndex, pageSize, keyword);

            var sns = ownerData.Dev.Select(i => i.Sn).ToArray();
            var portData = await this.rpcClientManager.GetCloudDeviceCommandClient().QueryVsPortsBySnAsync(new QueryVsPortsBySnRequest() { Sns = new ListOfStrings().AppendArray(sns) });

            // GroupJoin keys each port on the DeviceId of its first handler parameter, so each
            // returned port needs at least one, and a device can collect several ports. E.g. ports
            // COM3 and COM4 give PortName "COM3,COM4" on a disabled LightGray row; no ports give
            // "--" on an enabled, transparent row.
            var devices = ownerData.Dev.GroupJoin(portData.Data,
                d => d.Sn,
                p => p.HandlerParams.First().DeviceId,
                (d, gj) => new Serial2DeviceViewModel()
                {
                    IsSelected = false,
                    IsRowEnabled = string.Join(",", gj.Select(p => p.PortName)) == "" ? true : false,
                    RowColor = string.Join(",", gj.Select(p => p.PortName)) == "" ? Brushes.Transparent : Brushes.LightGray,
                    DeviceId = d.Sn,
                    DeviceName = d.Name,
                    PortName = gj.Any() ? (string.Join(",", gj.Select(p => p.PortName))) : DEFAULT_PLACE_HOLDER,
                    DeviceStatus = (Common.Models.DeviceStatus)d.OnlineStatus,
                    IsOldDevice = d.IsOldDevice
                }).ToList();

            // The list is replaced rather than edited, so bindings see a new collection; the
            // selection is reset after it because old indexes do not apply to the new list.
            this.Serial2DeviceList = new Serial2DeviceSortableBindingList(devices);
            this.serial2DevicePager.TotalCount = ownerData.Total;
            this.Serial2DeviceSelectedIndex = -1;
        }

        /// <summary>
        /// OnServiceEvent
        /// </summary>
        /// <param name="e"></param>
        private void OnServiceEvent(ServiceEventArgs e)
        {
            // The payload is unpacked as IoChannelChangedOriginalData for both event types.
            var originalData = e
                .OriginalData
                .Unpack<IoChannelChangedOriginalData>();

            // Events that arrive before the first device page has loaded are dropped.
            if (this.serial2DeviceList != null)
            {
                IEnumerable<Serial2DeviceViewModel> devices;
                switch (e.EventType)
                {
                    case ServiceEventType.IoChannelChanged:
                        // Channel changes match rows by PortName and device changes match rows by
                        // DeviceId, both against the payload's PortNames list; a row showing
                        // "COM3,COM4" matches only if that joined text itself is in the list.
                        devices = this.serial2DeviceList.Where(i => originalData.PortNames.List.Contains(i.PortName));
                        break;
                    case ServiceEventType.DeviceChanged:
                        devices = this.serial2DeviceList.Where(i => originalData.PortNames.List.Contains(i.DeviceId));
                        break;
                    default:
                        devices = null;
                        break;
                }

                if (devices != null)
                {
                    // ChangeType组合枚举，这里需要查出所有有效枚举进行判定
                    devices.ForEach(i =>
                    {
                        // E.g. a Type combining two flags makes two UpdateStatus calls on the same
                        // row. A member whose value is 0, if the enum defines one, passes HasFlag
                        // for any Type.
                        var changeType = (IoChannelChangedOriginalDataType)originalData.Type;
                        foreach (IoChannelChangedOriginalDataType option in Enum.GetValues(typeof(IoChannelChangedOriginalDataType)))
                        {
                            if (changeType.HasFlag(option))
                            {
                                i.UpdateStatus(option, originalData);
                            }
                        }
                    }).Count();
                }
            }
        }
        #endregion

        #region Group

        private string serial2GroupKeyword;
        private readonly PagerViewMode serial2GroupPager;
        /// <summary>
        /// Page对象
        /// </summary>
        public PagerViewMode Serial2GroupPager
        {
            get { return this.serial2GroupPager; }
        }

        /// <summary>
        /// Group rows for the current page; each load replaces the whole list.
        /// </summary>
        private Serial2GroupSortableBindingList serial2GroupList;
        /// <summary>
        /// List对象
        /// </summary>
        public Serial2GroupSortableBindingList Serial2GroupList
        {
            get { return this.serial2GroupList; }
            set { this.SetProperty(ref this.serial2GroupList, value); }
        }

        /// <summary>
        /// -1 means no group row; every group page load resets it to -1.
        /// </summary>
        private int serial2GroupSelectedIndex = -1;
        /// <summary>
        /// 选中行索引
        /// </summary>
        public int Serial2GroupSelectedIndex
        {
            get { return this.serial2GroupSelectedIndex; }
            set { this.SetProperty(ref this.serial2GroupSelectedIndex, value); }
        }

        /// <summary>
        /// 输入Keyword
        /// </summary>
        public string Serial2GroupKeyword
        {
            get { return this.serial2GroupKeyword; }
            set
            {
                this.SetProperty(ref this.serial2GroupKeyword, value);
            }
        }

        /// <summary>
        /// Port chosen in the group tab; Confirm passes it to AddGroupChannel and VerifyGroup
        /// requires it to be non-empty.
        /// </summary>
        private string serial2GroupSelectedSerialPort;
        public string Serial2GroupSelectedSerialPort
        {
            get { return this.serial2GroupSelectedSerialPort; }
            set
            {
                this.SetProperty(ref this.serial2GroupSelectedSerialPort, value);
            }
        }

        /// <summary>
        /// Optional remark; when empty, the group channel is named after the group.
        /// </summary>
        private string serial2GroupRemark;
        public string Serial2GroupRemark
        {
            get { return this.serial2GroupRemark; }
            set { SetProperty(ref this.serial2GroupRemark, value); }
        }

        /// <summary>
        /// Click Search
        /// </summary>
        public ICommand Serial2GroupSearchCommand
        {
            get
            {
                return new AnotherCommandImplementation(Serial2GroupSearch);
            }
        }


        /// <summary>
        /// Click Add
        /// </summary>
        public ICommand Serial2GroupAddCommand
        {
            get
            {
                return new AnotherCommandImplementation(Serial2GroupAdd);
            }
        }

        /// <summary>
        /// Click Paging按钮
        /// </summary>
        public ICommand LoadSerial2GroupPageCommand
        {
            get
            {
                return new AnotherCommandImplementation(LoadSerial2GroupPage);
            }
        }

        public ICommand Serial2GroupInfoCommand
        {
            get
            {
                return new AnotherCommandImplementation(Serial2GroupInfo);
            }
        }

        public ICommand Serial2GroupSelectionChangedCommand
        {
            get
            {
                return new AnotherCommandImplementation(this.Serial2GroupSelectionChanged);
            }
        }

        private void Serial2GroupSelectionChanged(object e)
        {
            // Same bounds guard as the device list; selecting a group triggers no server call.
            if (serial2GroupSelectedIndex < 0 || serial2GroupList.Count <= serial2GroupSelectedIndex)
            {
                return;
            }

            var deviceVm = serial2GroupList[serial2GroupSelectedIndex];

            // Groups that already have a port are disabled and are left unselected.
            if (!deviceVm.IsRowEnabled)
            {
                deviceVm.IsSelected = true;
                deviceVm.IsSelected = false;
                return;
            }

            deviceVm.IsSelected = true;
        }

        private void Serial2GroupSearch(object e)
        {
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                await LoadS2GCurrentPageCore(serial2GroupPager.CurrentPageIndex, serial2GroupPager.PageSize, serial2GroupKeyword);
            }, owner, null, "CloudCreateWindow_CreateRootDialog", saveButtonKey: null, failureButtonKey: null, exCallback: null, canClose: true, isCheckSocketConn: true);
        }

        private void Serial2GroupAdd(object e)
        {
            Application.Current.OpenNewWindowDialog<CloudAddGroupWindow, CloudAddGroupViewModel>("DIALOG2_SHOW", out var addRes, owner, null, null);
            // Reloads the group page only when the add dialog reports true.
            if (addRes == true)
            {
                Serial2GroupLoad();
            }
        }

        private void LoadSerial2GroupPage(object obj)
        {
            var args = obj as LoadPageEventArgs;
            if (args is null)
            {
                return;
            }
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                await LoadS2GCurrentPageCore(args.PageIndex, args.PageSize, serial2GroupKeyword);
            }, owner, null, "CloudCreateWindow_CreateRootDialog", saveButtonKey: null, failureButtonKey: null, exCallback: null, canClose: true, isCheckSocketConn: true);
            args.Handled = true;
        }

        /// <summary>
        /// Serial2GroupLoad
        /// </summary>
        private void Serial2GroupLoad()
        {
            Application.Current.ShowNotMainProgressDialogTask(async () =>
            {
                await LoadS2GCurrentPageCore(serial2GroupPager.CurrentPageIndex, serial2GroupPager.PageSize, serial2GroupKeyword);
            }, owner, null, "CloudCreateWindow_CreateRootDialog", saveButtonKey: null, failureButtonKey: null, exCallback: null, canClose: true, isCheckSocketConn: true);
        }

        private async Task LoadS2GCurrentPageCore(int pageIndex, int pageSize, string keyword)
        {
            // Groups are joined with their virtual ports through VirtualDeviceNo, the way devices
            // use Sn; group rows get no RowColor.
            var ownerData = await this.rpcDeviceManager.LoadGroupByPage(pageIndex, pageSize, keyword);

            var sns = ownerData.List.Select(i => i.VirtualDeviceNo).ToArray();
            var portData = await this.rpcClientManager.GetCloudDeviceCommandClient().QueryVsPortsBySnAsync(new QueryVsPortsBySnRequest() { Sns = new ListOfStrings().AppendArray(sns) });

            var devices = ownerData.List.GroupJoin(portData.Data,
                d => d.VirtualDeviceNo,
                p => p.HandlerParams.First().DeviceId,
                (d, gj) => new Serial2GroupViewModel()
                {
                    Id = d.Id,
                    IsSelected = false,
                    IsRowEnabled = string.Join(",", gj.Select(p => p.PortName)) == "" ? true : false,
                    VirtualDeviceNo = d.VirtualDeviceNo,
                    Name = d.Name,
                    DeviceIdsCount = d.DeviceIdsCount,
                    PortName = gj.Any() ? (string.Join(",", gj.Select(p => p.PortName))) : DEFAULT_PLACE_HOLDER
                }).ToList();

            // Replaces the list and resets the selection to -1, as the device loader does.
            this.Serial2GroupList = new Serial2GroupSortableBindingList(devices);
            this.serial2GroupPager.TotalCount = ownerData.Total;
            this.Serial2GroupSelectedIndex = -1;
        }

        private void Serial2GroupInfo(object e)
        {
            // Needs a selected row of the current group list; the button is there without one.
            if (serial2GroupList == null || Serial2GroupSelectedIndex < 0 || Serial2GroupSelectedIndex >= serial2GroupList.Count)
            {
                return;
            }

            // Passes the selected row to the info dialog as the transGroup constructor parameter;
            // the dialog's result is not used.
            var transGroup = serial2GroupList[Serial2GroupSelectedIndex];

            var res = Application.Current.OpenNewWindowDialog<TransGroupInfoWindow, TransGroupInfoViewModel>("DIALOG2_SHOW", out var win, owner,
             null, new Autofac.NamedParameter("transGroup", transGroup));
        }

        #endregion

        #region Dispose

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes only on an explicit Dispose that has not already run; base.Dispose is
            // called either way.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    this.serviceEvent.Unsubscribe(this.OnServiceEvent);
                }
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
