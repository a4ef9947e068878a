/*
 * Shows the remote device's virtual serial port channels one page at a time and runs create, edit,
 * delete, reset, import and global-setting commands against it over gRPC. Most commands open a
 * modal dialog or call an RPC inside a progress dialog, then reload the current page through
 * GetDataByPage. GetDataByPage first refreshes the global channel parameters through
 * LoadGlobalChannelParams, then queries the page and wraps each item with those parameters. Two
 * background-thread event handlers update the rows of the loaded page in place: event type 1
 * carries status changes and type 2 carries traffic counters. Page rows, the total count, the
 * global parameters and one CancellationTokenSource are shared by all of these paths, and Dispose
 * unsubscribes the handlers and cancels that source.
 */
#region using

using Autofac.Core;

using Autofac;

using Common.Abstractions;
using Common.Events;
using Common.Models;
using Common.Rpc.Grpc;
using Common.Rpc.Grpc.Common;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Common.Utils;

using Google.Protobuf;

using Newtonsoft.Json;

using Prism.Events;

using UICore.Location;
using UICore.Rpc;
using UICore.Views;
using UICore.Wpf;
using UICore.Wpf.Controls;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;
using UICore.Wpf.Mvvm.ViewModels;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace UICore.ViewModels
{
    public class MainWindowViewModel : BaseMainWindowViewModel
    {

        #region construct


        /// <summary>
        /// Passed as the owner of every modal dialog the commands open.
        /// </summary>
        protected readonly Window owner;
        protected readonly ISimpleLogger logger;
        protected readonly RpcClientManager rpcClientManager;
        /// <summary>
        /// Kept so Dispose can unsubscribe both handlers from the same event instance.
        /// </summary>
        protected readonly ServiceEvent serviceEvent;



        /// <summary>
        /// Holds only the rows of the currently loaded page; each reload replaces the whole list
        /// rather than editing it, and it stays null until the first load finishes.
        /// </summary>
        private MainDataSortableBindingList dataList;


        /// <summary>
        /// TotalCount starts at -1 and is first set by GetDataByPage when a page query returns.
        /// </summary>
        protected PagerViewMode pager;
        /// <summary>
        /// Its token, passed through CreateDelayToken, goes to the page, delete, reset and
        /// parameter queries; it is cancelled only in Dispose.
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// Row index bound to the grid's selection; Edit, Info, Delete, Reset and Monitoring use it
        /// to index dataList directly.
        /// </summary>
        private int dataSelectedIndex;

        /// <summary>
        /// These three flags mirror the server's global settings and are overwritten by
        /// LoadGlobalChannelParams after every fetch.
        /// </summary>
        private bool simulateBaudRateMenuChecked;
        private bool synchronizeBaudRateMenuChecked;
        private bool keepAliveMenuChecked;

        /// <summary>
        /// Last global parameters fetched; handed to each VsPortViewModel that GetDataByPage
        /// builds.
        /// </summary>
        protected SetGlobalChannelParamsRpcModel globalParams;
        /// <summary>
        /// Total channel count from the last page query; Create compares it with 50.
        /// </summary>
        private long totalCount;

        /// <summary>
        /// The aggregator is used only to fetch ServiceEvent. Each subscription is weak because
        /// keepSubscriberReferenceAlive is false, and Dispose also removes both handlers
        /// explicitly.
        /// </summary>
        public MainWindowViewModel(Window owner, ISimpleLogger logger,
            RpcClientManager rpcClientManager, IEventAggregator eventAggregator)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));

            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.serviceEvent = eventAggregator.GetEvent<ServiceEvent>();
            // The filters split the event stream so that type 1 reaches only OnServiceEvent and
            // type 2 reaches only OnServiceEventCounter, both on a background thread.
            this.serviceEvent.Subscribe(OnServiceEvent, ThreadOption.BackgroundThread, false,
                e => e.EventType == 1);
            this.serviceEvent.Subscribe(OnServiceEventCounter, ThreadOption.BackgroundThread, false,
                e => e.EventType == 2);
            pager = new PagerViewMode(GlobalConstant.DEFAULT_PAGE_SIZE)
            {
                TotalCount = -1
            };

            cts = new CancellationTokenSource();


        }

        #endregion

        #region properties

        public string CurrentUserName => "Login";


        public MainDataSortableBindingList DataList
        {
            get => dataList;
            set => SetProperty(ref dataList, value);
        }

        public int DataSelectedIndex
        {
            get => dataSelectedIndex;
            set => SetProperty(ref dataSelectedIndex, value);
        }

        public PagerViewMode Pager => pager;


        public bool SimulateBaudRateMenuChecked
        {
            get => simulateBaudRateMenuChecked;
            set => SetProperty(ref simulateBaudRateMenuChecked, value);
        }

        public bool SynchronizeBaudRateMenuChecked
        {
            get => synchronizeBaudRateMenuChecked;
            set => SetProperty(ref synchronizeBaudRateMenuChecked, value);
        }

        public bool KeepAliveMenuChecked
        {
            get => keepAliveMenuChecked;
            set => SetProperty(ref keepAliveMenuChecked, value);
        }


        #endregion

        #region Commands


        /// <summary>
        /// Every read of one of these properties builds a new command that wraps the handler
        /// method.
        /// </summary>
        public ICommand LoadedCommand => new AnotherCommandImplementation(Loaded);
        public ICommand LoadPageCommand => new AnotherCommandImplementation(LoadPage);

        public ICommand CreateCommand => new AnotherCommandImplementation(Create);
        public ICommand BatDeleteCommand => new AnotherCommandImplementation(BatDelete);
        public ICommand AutoCreateCommand => new AnotherCommandImplementation(AutoCreate);
        public ICommand ResetCounterCommand => new AnotherCommandImplementation(ResetCounter);
        public ICommand ImportExportCommand => new AnotherCommandImplementation(ImportExport);
        public ICommand EditCommand => new AnotherCommandImplementation(Edit);
        public ICommand InfoCommand => new AnotherCommandImplementation(Info);
        public ICommand DeleteCommand => new AnotherCommandImplementation(Delete);
        public ICommand ResetCommand => new AnotherCommandImplementation(Reset);
        public ICommand MonitoringCommand => new AnotherCommandImplementation(Monitoring);

        public ICommand SerialPackTimeMenuCommand => new AnotherCommandImplementation(SerialPackTime);
        public ICommand SimulateBaudRateMenuCommand => new AnotherCommandImplementation(SimulateBaudRate);
        public ICommand SynchronizeBaudRateMenuCommand => new AnotherCommandImplementation(SynchronizeBaudRate);
        public ICommand KeepAliveMenuCommand => new AnotherCommandImplementation(KeepAlive);



        #endregion


        #region

        /// <summary>
        /// Tri-state header checkbox. The getter returns false for a null or empty list, the shared
        /// value when all rows agree, and null when they differ; for rows true, false, true the
        /// distinct set has two values, so the result is null. Setting null does nothing, while
        /// true or false is applied to every row.
        /// </summary>
        public bool? IsAllItems1Selected
        {
            get
            {
                if (DataList == null || !DataList.Any())
                {
                    return false;
                }

                List<bool> vs = DataList.Select(item => item.IsSelected).Distinct().ToList();
                if (vs.Count != 1)
                {
                    return null;
                }

                return vs.Single();
            }


            set
            {
                if (value != null)
                {
                    SelectAll((bool)value, DataList);
                    RaisePropertyChanged("IsAllItems1Selected");
                }
            }
        }

        #endregion

        #region Member methods

        /// <summary>
        /// Always loads page 1, whatever page the pager shows, and runs the progress dialog from a
        /// thread-pool task.
        /// </summary>
        private void Loaded(object obj)
        {
            Task.Run(() =>
            {
                Application.Current.ShowProgressDialogTask(
                    async () =>
                    {
                        logger.Verbose("mainwindow vm loaded command.", "DefaultVerbose");


                        (List<VsPortViewModel> dataList1, long totalCount1) = await GetDataByPage(1, pager.PageSize);
                        totalCount = totalCount1;
                        DataList = new MainDataSortableBindingList(dataList1);
                    });
            });
        }

        /// <summary>
        /// Ignores any argument that is not LoadPageEventArgs. Handled is set once
        /// ShowProgressDialogTask returns, and the selection header is cleared after the new page
        /// is assigned.
        /// </summary>
        private void LoadPage(object obj)
        {
            if (obj is not LoadPageEventArgs eventArgs)
            {
                return;
            }

            Application.Current.ShowProgressDialogTask(
                async () =>
                {
                    (List<VsPortViewModel> dataList1, long totalCount1) =
                        await GetDataByPage(eventArgs.PageIndex, eventArgs.PageSize);
                    totalCount = totalCount1;
                    DataList = new MainDataSortableBindingList(dataList1);
                    IsAllItems1Selected = false;
                });

            eventArgs.Handled = true;
        }

        /// <summary>
        /// The warning at 50 or more channels is only informational; the create dialog still opens
        /// after it is dismissed.
        /// </summary>
        private void Create(object obj)
        {
            if (totalCount >= 50)
            {
                Application
                    .Current.ShowMainWindowsMessageBox(
                        Application.Current.FindResourceSafe<string>("MSG_Warning_50_Coms"),
                        "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

            Application.Current.OpenNewWindowDialog<LocalCreateWindow,
                LocalCreateViewModel>("DIALOG1_SHOW", out bool? newWindowDialogResult, owner);

            // A dialog result of false or null leaves the list as it is; only true reloads the
            // current page.
            if (newWindowDialogResult != null && (bool)newWindowDialogResult)
            {
                Application.Current.ShowProgressDialogTask(
                    async () =>
                    {
                        (List<VsPortViewModel> dataList1, long totalCount1) =
                            await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
                        totalCount = totalCount1;
                        DataList = new MainDataSortableBindingList(dataList1);
                        IsAllItems1Selected = false;
                    });
            }
        }

        /// <summary>
        /// Same flow as Create without the count warning: the dialog result decides whether the
        /// current page is reloaded.
        /// </summary>
        private void AutoCreate(object obj)
        {
            Application.Current.OpenNewWindowDialog<AutoSPCreateWindow, AutoCreateViewModel>("DIALOG2_SHOW",
                out bool? newWindowDialogResult, owner);
            if (newWindowDialogResult != null && (bool)newWindowDialogResult)
            {
                Application.Current.ShowProgressDialogTask(
                    async () =>
                    {
                        (List<VsPortViewModel> dataList1, long totalCount1) =
                            await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
                        totalCount = totalCount1;
                        DataList = new MainDataSortableBindingList(dataList1);
                        IsAllItems1Selected = false;
                    });
            }
        }

        /// <summary>
        /// The first delegate deletes every selected row of the loaded page and then reloads that
        /// page. The second delegate throws with the NO_PORTS_SELECTED text when no row is selected
        /// and otherwise yields true. The confirmation text is passed as the last argument.
        /// </summary>
        private void BatDelete(object obj)
        {
            Application.Current.ShowProgressDialogTask(
                async () =>
                {
                    ListOfStrings deleteList = new ListOfStrings();
                    // Only rows on the loaded page can be selected, so the request carries their
                    // PortName values and nothing from other pages.
                    deleteList.List.AddRange(dataList.Where(i => i.IsSelected).Select(i => i.PortName));
                    await rpcClientManager.GetLanDeviceCommandClient().DeleteVsPortChannelByNamesAsync(
                        new DeleteVsPortChannelByNamesRequest
                        {
                            Names = deleteList
                        }, cts.Token.CreateDelayToken()).Ok();

                    (List<VsPortViewModel> dataList1, long totalCount1) =
                        await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
                    totalCount = totalCount1;
                    DataList = new MainDataSortableBindingList(dataList1);
                    IsAllItems1Selected = false;
                },
                () =>
                {
                    if (dataList.Where(i => i.IsSelected).Select(i => i.PortName).Count() == 0)
                    {
                        throw new Exception(Application.Current.FindResourceSafe<string>("NO_PORTS_SELECTED"));
                    }

                    return Task.FromResult(true);
                }, null, null, null, null, true,
                true, true, Application.Current.FindResourceSafe<string>("MSG_Confirm_Delete_Message"));
        }

        /// <summary>
        /// Resets the counters of the selected rows by PortName and uses the same no-selection
        /// check as BatDelete. The page is not reloaded afterward; row counters change only when
        /// OnServiceEventCounter receives a new snapshot.
        /// </summary>
        private void ResetCounter(object obj)
        {
            Application.Current.ShowProgressDialogTask(
                async () =>
                {
                    // Despite its name, this list carries the port names whose counters are to be
                    // reset.
                    ListOfStrings deleteList = new ListOfStrings();
                    deleteList.List.AddRange(dataList.Where(i => i.IsSelected).Select(i => i.PortName));
                    await rpcClientManager.GetLanDeviceCommandClient().ResetCounter(
                        new ResetCounterRequest
                        {
                            Names = deleteList
                        }, cts.Token.CreateDelayToken()).Ok();
                }, () =>
                {
                    if (dataList.Where(i => i.IsSelected).Select(i => i.PortName).Count() == 0)
                    {
                        throw new Exception(Application.Current.FindResourceSafe<string>("NO_PORTS_SELECTED"));
                    }

                    return Task.FromResult<bool>(true);
                });
        }

        /// <summary>
        /// Same dialog-then-reload flow as AutoCreate, using the import/export window.
        /// </summary>
        private void ImportExport(object obj)
        {
            Application.Current.OpenNewWindowDialog<SPImportExportWindow, SPImOrExViewModel>("DIALOG2_SHOW",
                out bool? newWindowDialogResult, owner);
            if (newWindowDialogResult != null && (bool)newWindowDialogResult)
            {
                Application.Current.ShowProgressDialogTask(
                    async () =>
                    {
                        (List<VsPortViewModel> dataList1, long totalCount1) =
                            await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
                        totalCount = totalCount1;
                        DataList = new MainDataSortableBindingList(dataList1);
                        IsAllItems1Selected = false;
                    });
            }
        }

        /// <summary>
        /// The selected row is handed to the edit view model's constructor through an Autofac
        /// NamedParameter matched by the name vsPort.
        /// </summary>
        private void Edit(object obj)
        {
            VsPortViewModel vsPort = dataList[dataSelectedIndex];
            Application.Current.OpenNewWindowDialog<LocalEditWindow,
                LocalEditViewModel>("DIALOG1_SHOW", out bool? newWindowDialogResult, owner,
                new Parameter[] { new NamedParameter("vsPort", vsPort) });

            if (newWindowDialogResult != null && (bool)newWindowDialogResult)
            {
                Application.Current.ShowProgressDialogTask(
                    async () =>
                    {
                        (List<VsPortViewModel> dataList1, long totalCount1) =
                            await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
                        totalCount = totalCount1;
                        DataList = new MainDataSortableBindingList(dataList1);
                        IsAllItems1Selected = false;
                    });
            }
        }

        /// <summary>
        /// Read-only view of the selected row. The parameter array goes in the position after a
        /// null argument, and nothing is reloaded when the dialog closes.
        /// </summary>
        private void Info(object obj)
        {
            VsPortViewModel vsPort = dataList[dataSelectedIndex];
            Application.Current.OpenNewWindowDialog<LocalInfoWindow,
                LocalInfoViewModel>("DIALOG1_SHOW", out bool? newWindowDialogResult, owner,
                null, new Parameter[] { new NamedParameter("vsPort", vsPort) });
        }

        /// <summary>
        /// Deletes the single selected row, identified by its Name, after the confirmation text
        /// given as the last argument, then reloads the current page.
        /// </summary>
        private void Delete(object obj)
        {
            Application.Current.ShowProgressDialogTask(
                async () =>
                {
                    ListOfStrings deleteList = new ListOfStrings();
                    deleteList.List.Add(dataList[dataSelectedIndex].Name);
                    await rpcClientManager.GetLanDeviceCommandClient().DeleteVsPortChannelByNamesAsync(
                        new DeleteVsPortChannelByNamesRequest
                        {
                            Names = deleteList
                        }, cts.Token.CreateDelayToken()).Ok();

                    (List<VsPortViewModel> dataList1, long totalCount1) =
                        await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
                    totalCount = totalCount1;
                    DataList = new MainDataSortableBindingList(dataList1);
                    IsAllItems1Selected = false;
                },
                null, null, null, null, null, true,
                true, true, Application.Current.FindResourceSafe<string>("MSG_Confirm_Delete_Message"));
        }

        /// <summary>
        /// Resets the counters of the selected row by its Name; no page reload or confirmation
        /// follows.
        /// </summary>
        private void Reset(object obj)
        {
            Application.Current.ShowProgressDialogTask(
                async () =>
                {
                    ListOfStrings deleteList = new ListOfStrings();
                    deleteList.List.Add(dataList[dataSelectedIndex].Name);
                    await rpcClientManager.GetLanDeviceCommandClient().ResetCounter(
                        new ResetCounterRequest
                        {
                            Names = deleteList
                        }, cts.Token.CreateDelayToken()).Ok();
                });
        }

        /// <summary>
        /// Opens a non-modal monitoring window with comName set to the row's PortName and
        /// deviceName set to its Remark.
        /// </summary>
        private void Monitoring(object obj)
        {
            VsPortViewModel vsPort = dataList[dataSelectedIndex];
            Application.Current.OpenNewWindow<DataMonitoringWindow, DataMonitoringWindowViewModel>(null,
                new NamedParameter("comName", vsPort.PortName),
                new NamedParameter("deviceName", vsPort.Remark)
            );
        }

        /// <summary>
        /// The settings window uses EmptyViewModel. On a true result only the global parameters are
        /// refetched; the channel list is not reloaded.
        /// </summary>
        private void SerialPackTime(object obj)
        {
            Application.Current.OpenNewWindowDialog<SerialPackTimeSettingWindow, EmptyViewModel>("DIALOG1_SHOW",
                out bool? newWindowDialogResult, owner);
            if (newWindowDialogResult != null && (bool)newWindowDialogResult)
            {
                Application.Current.ShowProgressDialogTask(
                    async () => { await LoadGlobalChannelParams(); });
            }
        }

        /// <summary>
        /// Sends the current value of the flag as the simulate-baud-rate setting, then refetches
        /// the parameters so the flag reflects the server's value. The last delegate inverts the
        /// flag.
        /// </summary>
        private void SimulateBaudRate(object obj)
        {
            Application.Current.ShowProgressDialogTask(
                async () =>
                {
                    // Type tells the server which one of the request's setting fields to apply.
                    SetGlobalChannelParamsRequest request = new SetGlobalChannelParamsRequest();
                    request.Type = GlobalChannelParamsType.Simbaudrate;
                    request.SimBaudRate = simulateBaudRateMenuChecked;
                    await rpcClientManager.GetLanDeviceCommandClient().SetGlobalChannelParams(request).Ok();

                    await LoadGlobalChannelParams();
                },
                null, null, null, null,
                (_, _) => { SimulateBaudRateMenuChecked = !simulateBaudRateMenuChecked; });
        }

        /// <summary>
        /// Same flow as SimulateBaudRate, using the synchronize-baud-rate type and flag.
        /// </summary>
        private void SynchronizeBaudRate(object obj)
        {
            Application.Current.ShowProgressDialogTask(
                async () =>
                {
                    SetGlobalChannelParamsRequest request = new SetGlobalChannelParamsRequest();
                    request.Type = GlobalChannelParamsType.Syncbaudrate;
                    request.SyncBaudRate = synchronizeBaudRateMenuChecked;
                    await rpcClientManager.GetLanDeviceCommandClient().SetGlobalChannelParams(request).Ok();

                    await LoadGlobalChannelParams();
                },
                null, null, null, null,
                (_, _) => { SynchronizeBaudRateMenuChecked = !synchronizeBaudRateMenuChecked; });
        }

        /// <summary>
        /// Same flow as SimulateBaudRate, using the keep-alive type and flag.
        /// </summary>
        private void KeepAlive(object obj)
        {
            Application.Current.ShowProgressDialogTask(
                async () =>
                {
                    SetGlobalChannelParamsRequest request = new SetGlobalChannelParamsRequest();
                    request.Type = GlobalChannelParamsType.Keepalive;
                    request.KeepAlive = keepAliveMenuChecked;
                    await rpcClientManager.GetLanDeviceCommandClient().SetGlobalChannelParams(request).Ok();

                    await LoadGlobalChannelParams();
                },
                null, null, null, null,
                (_, _) => { KeepAliveMenuChecked = !keepAliveMenuChecked; });
        }

        /// <summary>
        /// Unpacks a channel-change payload and applies it to matching rows on the loaded page.
        /// Rows on other pages are unaffected.
        /// </summary>
        private void OnServiceEvent(ServiceEventArgs e)
        {
            IoChannelChangedOriginalData od =
                e.OriginalData.Unpack<IoChannelChangedOriginalData>();
            if (dataList != null)
            {
                dataList.Where(i => od.PortNames.List.Contains(i.PortName)).ForEach(i =>
                {
                    // Type is treated as a bit set, so each flag found in it causes one
                    // UpdateStatus call; a value combining two members produces two calls. A
                    // member with value zero would match every event, because HasFlag of zero is
                    // always true.
                    IoChannelChangedOriginalDataType type = (IoChannelChangedOriginalDataType)od.Type;
                    foreach (var _type in (IoChannelChangedOriginalDataType[])Enum.GetValues(
                                 typeof(IoChannelChangedOriginalDataType)))
                    {
                        if (type.HasFlag(_type))
                        {
                            i.UpdateStatus(_type, od);
                        }
                    }
                }).Count();
            }
        }

        /// <summary>
        /// Applies a counter snapshot keyed by port name to every row on the loaded page. A row
        /// missing from the snapshot is set to zero; with a snapshot that holds only COM3 and rows
        /// COM3 and COM4, COM4 shows 0 for both counters.
        /// </summary>
        private void OnServiceEventCounter(ServiceEventArgs e)
        {
            CounterCurrentOriginalData od =
                e.OriginalData.Unpack<CounterCurrentOriginalData>();
            if (dataList != null)
            {
                dataList.ForEach(i =>
                {
                    if (od.Data.TryGetValue(i.PortName, out CounterData rd))
                    {
                        i.SerialReceived = rd.SerialReceived;
                        i.NetReceived = rd.NetReceived;
                    }
                    else
                    {
                        i.SerialReceived = 0;
                        i.NetReceived = 0;
                    }
                }).Count();
            }
        }

        /// <summary>
        /// Each assignment fires that row's IsSelected change, which in turn raises
        /// IsAllItems1Selected through the handler attached in GetDataByPage.
        /// </summary>
        private static void SelectAll(bool select, IEnumerable<VsPortViewModel> models)
        {
            foreach (VsPortViewModel vm in models)
            {
                vm.IsSelected = select;
            }
        }


        /// <summary>
        /// Refreshes the global parameters first so that every row is built with current values. It
        /// then queries the page, registers each row with the LocationManager resolved from the
        /// Autofac container, and attaches a handler that re-raises IsAllItems1Selected whenever a
        /// row's IsSelected changes. As a side effect it sets pager.TotalCount, while callers copy
        /// the returned total into the field themselves.
        /// </summary>
        protected Task<(List<VsPortViewModel> List, long Total)> GetDataByPage(int pageIndex,
            int pageSize)
        {
            return Task.Run(async () =>
            {
                await LoadGlobalChannelParams();
                QueryVsPortsByPageRequestResult vsPortsByPageResult =
                    await rpcClientManager.GetLanDeviceCommandClient().QueryVsPortsByPageAsync(
                        new QueryVsPortsByPageRequest()
                        {
                            PageIndex = pageIndex,
                            PageSize = pageSize
                        }, cts.Token.CreateDelayToken());
                // This local shadows the totalCount field; the field is updated only by callers.
                long totalCount = vsPortsByPageResult.TotalCount;
                List<VsPortViewModel> dataList1 =
                    vsPortsByPageResult.Data.Select(i =>
                    {
                        VsPortViewModel vsPortViewModel = new VsPortViewModel(i, globalParams);
                        GlobalHelper.Default.AutofacContainerHost.Resolve<LocationManager>()
                            .AddChangeLocationComponent(vsPortViewModel);
                        return vsPortViewModel;
                    }
                    ).RegisterPropertyChanged((sender, args) =>
                {
                    if (args.PropertyName == nameof(VsPortViewModel.IsSelected))
                    {
                        RaisePropertyChanged(nameof(IsAllItems1Selected));
                    }
                }).ToList();
                pager.TotalCount = totalCount;
                return (dataList1, totalCount);
            });
        }

        /// <summary>
        /// Sends an empty request and stores the reply in globalParams, then copies its three
        /// switches into the menu flags. Those property changes are raised from a thread-pool
        /// thread.
        /// </summary>
        protected Task LoadGlobalChannelParams()
        {
            return Task.Run(async () =>
            {
                SetGlobalChannelParamsRpcModel gp =
                    await rpcClientManager.GetLanDeviceCommandClient()
                        .GetGlobalChannelParams(new(), cts.Token.CreateDelayToken());
                globalParams = gp;
                SimulateBaudRateMenuChecked = globalParams.SimBaudRate;
                SynchronizeBaudRateMenuChecked = globalParams.SyncBaudRate;
                KeepAliveMenuChecked = globalParams.KeepAlive;
            });
        }

        #endregion
        
        #region Implementation IDisposable
        
        /// <summary>
        /// Handlers are removed and the token source is cancelled only on an explicit dispose that
        /// has not already run, while base.Dispose is called in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    serviceEvent.Unsubscribe(OnServiceEvent);
                    serviceEvent.Unsubscribe(OnServiceEventCounter);
                    cts.Cancel();
                }
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
