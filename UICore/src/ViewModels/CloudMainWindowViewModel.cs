/*
 * Shows virtual ports from two sources in paged, bindable lists: a cloud device command client and
 * a LAN device command client reached through the base class. Each user action runs inside a
 * progress dialog, sends an RPC with a token derived from the shared cancellation source, and then
 * reloads the affected page by replacing the whole list. Cloud pages come from CloudGetDataByPage,
 * which also refreshes global channel params and wires each row's IsSelected changes back to the
 * tri-state select-all property. Two background service-event subscriptions update rows in place.
 * Dispose unsubscribes both and cancels the shared source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows;
using UICore.Wpf.Domain;
using UICore.Wpf.Controls;
using Common;
using UICore.Wpf;
using Common.Abstractions;
using System.Threading;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using UICore.Rpc;
using UICore.ViewModels;
using UICore.Views;
using static UICore.Wpf.ApplicationExtensions;
using Grpc.Core;
using MaterialDesignThemes.Wpf;
using UICore.Wpf.Mvvm;
using Common.Rpc.Grpc.Common;
using Common.Utils;
using Autofac;
using Autofac.Core;
using Common.Events;
using Common.Models;
using System.Windows.Threading;
using Prism.Events;
using UICore.Location;

namespace UICore.ViewModels
{
    /// <summary>
    /// 表示CloudMainWindow视图的视图模型。
    /// <para></para>
    /// </summary>
    public class CloudMainWindowViewModel : MainWindowViewModel
    {
        /// <summary>
        /// Only read here to expose the current account name.
        /// </summary>
        private readonly IUserManager userManager;
        /// <summary>
        /// Null until the first cloud page loads, and replaced with a new list on every reload. The
        /// background event handlers read this field, so they only see the list that is current
        /// when the event arrives.
        /// </summary>
        private MainCloudDataSortableBindingList cloudDataList;
        /// <summary>
        /// Pager for the cloud list. It is separate from the base class's pager, which drives the
        /// LAN list.
        /// </summary>
        private PagerViewMode cloudPager;
        /// <summary>
        /// Every RPC token in this class is derived from this source. It is cancelled once, in
        /// Dispose, and never recreated.
        /// </summary>
        private CancellationTokenSource cts;

        /// <summary>
        /// CloudInfo, CloudDelete, CloudReset and CloudMonitoring all index the current cloud list
        /// with this value.
        /// </summary>
        private int cloudDataSelectedIndex;
        /// <summary>
        /// Holds the Total of whichever page query assigned it last. In methods that reload both
        /// lists, the LAN total is assigned after the cloud total, so it is the value kept.
        /// CloudCreate compares it against 50.
        /// </summary>
        private long totalCount;

        /// <summary>
        /// 初始化<see cref="CloudMainWindowViewModel"/>类的新实例。
        /// <para></para>
        /// </summary>
        /// <param name="owner">当前窗体。</param>
        /// <param name="logger"><see cref="ISimpleLogger"/>对象。</param>
        public CloudMainWindowViewModel(Window owner, ISimpleLogger logger, IUserManager userManager, RpcClientManager rpcClientManager, IEventAggregator eventAggregator) : base(owner, logger, rpcClientManager, eventAggregator)
        {
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            // The filter means this handler only receives IoChannelChanged events, on a background
            // thread. The false argument is Prism's keepSubscriberReferenceAlive, so the
            // subscription holds only a weak reference; Dispose still unsubscribes explicitly.
            serviceEvent.Subscribe(OnServiceEvent, ThreadOption.BackgroundThread, false, (e) => e.EventType == ServiceEventType.IoChannelChanged);
            serviceEvent.Subscribe(OnServiceEventCounter, ThreadOption.BackgroundThread, false, (e) => e.EventType == ServiceEventType.CounterChanged);

            // TotalCount stays -1 until CloudGetDataByPage stores the first server total.
            cloudPager = new PagerViewMode(GlobalConstant.DEFAULT_PAGE_SIZE) { TotalCount = -1 };
            cts = new CancellationTokenSource();
        }

        /// <summary>
        /// 获取当前名称
        /// </summary>
        public string CurrentUserName { get => userManager.CurrentUser?.Account; }

        /// <summary>
        /// Each of these getters builds a new command instance every time it is read.
        /// </summary>
        public ICommand LoadedCommand => new AnotherCommandImplementation(Loaded);
        public ICommand BatDeleteCommand => new AnotherCommandImplementation(BatDelete);
        public ICommand ResetCounterCommand => new AnotherCommandImplementation(ResetCounter);
        public ICommand ImportExportCommand => new AnotherCommandImplementation(ImportExport);
        public ICommand SynchronizeBaudRateMenuCommand => new AnotherCommandImplementation(SynchronizeBaudRate);

        #region 云端相关属性

        /// <summary>
        /// 虚拟端口数据集合。
        /// <para></para>
        /// </summary>
        public MainCloudDataSortableBindingList CloudDataList { get => cloudDataList; set => SetProperty(ref cloudDataList, value); }


        /// <summary>
        /// 当前选中项Pub。
        /// <para></para>
        /// </summary>
        public int CloudDataSelectedIndex { get => cloudDataSelectedIndex; set => SetProperty(ref cloudDataSelectedIndex, value); }

        public PagerViewMode CloudPager => cloudPager;

        #endregion

        /// <summary>
        /// 云端创建命令
        /// </summary>
        public ICommand CloudCreateCommand => new AnotherCommandImplementation(CloudCreate);

        /// <summary>
        /// 加载页码命令
        /// </summary>
        public ICommand CloudLoadPageCommand => new AnotherCommandImplementation(CloudLoadPage);

        /// <summary>
        /// 删除命令
        /// </summary>
        public ICommand CloudDeleteCommand => new AnotherCommandImplementation(CloudDelete);

        /// <summary>
        /// 计数器置零命令
        /// </summary>
        public ICommand CloudResetCommand => new AnotherCommandImplementation(CloudReset);

        /// <summary>
        /// 编辑命令
        /// </summary>
        public ICommand CloudEditCommand => new AnotherCommandImplementation(CloudEdit);

        /// <summary>
        /// 信息命令
        /// </summary>
        public ICommand CloudInfoCommand => new AnotherCommandImplementation(CloudInfo);

        /// <summary>
        /// 监控命令。
        /// </summary>
        public ICommand CloudMonitoringCommand => new AnotherCommandImplementation(CloudMonitoring);


        /// <summary>
        /// 所有项是否全部选中
        /// </summary>
        public bool? CloudIsAllItems1Selected
        {
            get
            {
                // A null or empty list reports unchecked rather than indeterminate.
                if (CloudDataList == null || !CloudDataList.Any())
                    return false;

                var dis = CloudDataList.Select(item => item.IsSelected).Distinct().ToList();

                // Distinct collapses the selection flags. For example, {true, true} gives true,
                // while {true, false} gives two values and returns null, the indeterminate state.
                return dis.Count == 1 ? dis.Single() : default(bool?);
            }
            set
            {
                // A null value coming from the view is ignored, so the user cannot set the mixed
                // state directly.
                if (value.HasValue)
                {
                    CloudSelectAll(value.Value, CloudDataList);
                    // Raised again after the bulk change. Each row change also raises this
                    // property through the handler registered in CloudGetDataByPage.
                    RaisePropertyChanged(nameof(CloudIsAllItems1Selected));
                }
            }
        }

        private void Loaded(object obj)
        {
            // Both loads run inside one progress dialog started from a pool thread. The cloud list
            // is fetched and assigned before the LAN query begins.
            Task.Run(() =>
            {
                Application.Current.ShowProgressDialogTask(async () =>
                {
                    logger.Verbose("mainwindow vm loaded command.");
                    var result = await CloudGetDataByPage(1, cloudPager.PageSize);
                    totalCount = result.Total;
                    CloudDataList = new MainCloudDataSortableBindingList(result.List);

                    // pager and GetDataByPage come from the base class and serve the LAN list.
                    var result1 = await GetDataByPage(1, pager.PageSize);
                    totalCount = result1.Total;

                    DataList = new MainDataSortableBindingList(result1.List);
                });
            });
        }

        private void BatDelete(object obj)
        {
            // The first delegate does the work. The second one validates: it throws the localized
            // message only when neither list has a selected port. The confirm text with
            // showConfirm asks the user before deleting.
            Application.Current.ShowProgressDialogTask(async () =>
            {
                var ids1 = new ListOfStrings();
                // This list may be empty if only LAN ports are selected; the cloud request is
                // still sent with no names.
                ids1.List.AddRange(cloudDataList.Where(i => i.IsSelected).Select(i => i.PortName));

                // The awaits run in sequence, so the LAN deletion starts only after the cloud page
                // has been reloaded.
                await rpcClientManager.GetCloudDeviceCommandClient().DeleteVsPortChannelByNamesAsync(new DeleteVsPortChannelByNamesRequest { Names = ids1 }, cancellationToken: cts.Token.CreateDelayToken()).Ok();
                var result1 = await CloudGetDataByPage(cloudPager.CurrentPageIndex, cloudPager.PageSize);
                totalCount = result1.Total;
                CloudDataList = new MainCloudDataSortableBindingList(result1.List);
                // Setting false sets IsSelected to false on every row of the freshly loaded list.
                CloudIsAllItems1Selected = false;

                var ids2 = new ListOfStrings();
                ids2.List.AddRange(DataList.Where(i => i.IsSelected).Select(i => i.PortName));

                await rpcClientManager.GetLanDeviceCommandClient().DeleteVsPortChannelByNamesAsync(new DeleteVsPortChannelByNamesRequest { Names = ids2 }, cancellationToken: cts.Token.CreateDelayToken()).Ok();
                var result2 = await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
                totalCount = result2.Total;
                DataList = new MainDataSortableBindingList(result2.List);
                IsAllItems1Selected = false;
            }, () =>
            {
                if (cloudDataList.Where(i => i.IsSelected).Select(i => i.PortName).Count() == 0)
                {
                    if (DataList.Where(i => i.IsSelected).Select(i => i.PortName).Count() == 0)
                    {
                        throw new Exception(Application.Current.FindResourceSafe<string>("NO_PORTS_SELECTED"));
                    }
                }
                return Task.FromResult(true);
            }, confirmTask: Application.Current.FindResourceSafe<string>("MSG_Confirm_Delete_Message"), showConfirm: true);
        }

        private void ResetCounter(object obj)
        {
            // Same two-step shape as BatDelete, with the same empty-selection check, but there is
            // no confirmation and no reload afterwards.
            Application.Current.ShowProgressDialogTask(async () =>
            {
                var ids1 = new ListOfStrings();
                ids1.List.AddRange(cloudDataList.Where(i => i.IsSelected).Select(i => i.PortName));

                await rpcClientManager.GetCloudDeviceCommandClient().ResetCounter(new ResetCounterRequest { Names = ids1 }, cancellationToken: cts.Token.CreateDelayToken()).Ok();

                var ids2 = new ListOfStrings();
                ids2.List.AddRange(DataList.Where(i => i.IsSelected).Select(i => i.PortName));

                await rpcClientManager.GetLanDeviceCommandClient().ResetCounter(new ResetCounterRequest { Names = ids2 }, cancellationToken: cts.Token.CreateDelayToken()).Ok();
            }, () =>
            {
                if (cloudDataList.Where(i => i.IsSelected).Select(i => i.PortName).Count() == 0)
                {
                    if (DataList.Where(i => i.IsSelected).Select(i => i.PortName).Count() == 0)
                    {
                        throw new Exception(Application.Current.FindResourceSafe<string>("NO_PORTS_SELECTED"));
                    }
                }
                return Task.FromResult(true);
            });
        }

        private void ImportExport(object obj)
        {
            // Opens a modal dialog. Both lists reload at their current pages only when the dialog
            // returns true.
            Application.Current.OpenNewWindowDialog<SPImportExportWindow, SPImOrExViewModel>("DIALOG2_SHOW", out bool? dialogResult, owner, null, null);
            if (dialogResult == true)
            {
                Application.Current.ShowProgressDialogTask(async () =>
                {
                    var result1 = await CloudGetDataByPage(cloudPager.CurrentPageIndex, cloudPager.PageSize);
                    totalCount = result1.Total;
                    CloudDataList = new MainCloudDataSortableBindingList(result1.List);
                    CloudIsAllItems1Selected = false;
                    var result2 = await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
                    totalCount = result2.Total;
                    DataList = new MainDataSortableBindingList(result2.List);
                    IsAllItems1Selected = false;
                });
            }
        }

        /// <summary>
        /// Runs on a background thread. It updates existing rows in place instead of reloading the
        /// page.
        /// </summary>
        private void OnServiceEvent(ServiceEventArgs e)
        {
            IoChannelChangedOriginalData originalData = e.OriginalData.Unpack<IoChannelChangedOriginalData>();
            // Events that arrive before the first cloud page loads are dropped.
            if (cloudDataList != null)
            {
                // Count() enumerates the sequence that ForEach returns; its value is discarded.
                _ = cloudDataList.Where(i => originalData.PortNames.List.Contains(i.PortName)).ForEach(i =>
                {
                    IoChannelChangedOriginalDataType diffSummary = (IoChannelChangedOriginalDataType)originalData.Type;

                    // Type is treated as a set of flags. Every enum value whose bits are present
                    // triggers one UpdateStatus call, so a Type combining two flags updates the
                    // row twice.
                    foreach (IoChannelChangedOriginalDataType item in Enum.GetValues(typeof(IoChannelChangedOriginalDataType)))
                    {
                        if (diffSummary.HasFlag(item))
                        {
                            i.UpdateStatus(item, originalData);
                        }
                    }
                }).Count();
            }
        }

        /// <summary>
        /// Also runs on a background thread and touches every row of the current cloud page.
        /// </summary>
        private void OnServiceEventCounter(ServiceEventArgs e)
        {
            CounterCurrentOriginalData originalData = e.OriginalData.Unpack<CounterCurrentOriginalData>();
            if (cloudDataList != null)
            {
                _ = cloudDataList.ForEach(i =>
                {
                    // Rows missing from the payload are reset to zero, so each event acts as a
                    // full snapshot for the page.
                    if (originalData.Data.TryGetValue(i.PortName, out CounterData value))
                    {
                        i.SerialReceived = value.SerialReceived;
                        i.NetReceived = value.NetReceived;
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
        /// The unsubscribes and the cancellation run only on an explicit dispose, guarded by the
        /// base class's disposedValue flag.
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

        private void SynchronizeBaudRate(object obj)
        {
            // The same request is sent to the LAN client, then to the cloud client, and then
            // global params are reloaded from the server.
            Application.Current.ShowProgressDialogTask(async () =>
            {
                var request = new SetGlobalChannelParamsRequest { Type = GlobalChannelParamsType.Syncbaudrate, SyncBaudRate = SynchronizeBaudRateMenuChecked };
                await rpcClientManager.GetLanDeviceCommandClient().SetGlobalChannelParams(request).Ok();
                await rpcClientManager.GetCloudDeviceCommandClient().SetGlobalChannelParams(request).Ok();
                await LoadGlobalChannelParams();

            }, null, null, null, null, (ex, _) =>
            {
                // The error callback inverts the flag that was sent, so the menu shows the
                // opposite of the failed request.
                SynchronizeBaudRateMenuChecked = !SynchronizeBaudRateMenuChecked;
            });

        }
        #region 云端

        private void CloudCreate(object obj)
        {
            // At 50 or more ports only a warning is shown; the create dialog still opens
            // afterwards.
            if (totalCount >= 50)
            {
                Application.Current.ShowMainWindowsMessageBox(Application.Current.FindResourceSafe<string>("MSG_Warning_50_Coms"), "", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // The returned tuple's Item2 is the view model the dialog used. The page reloads only
            // when the dialog was confirmed.
            var dialogResult = Application.Current.OpenNewWindowDialog<CloudCreateWindow, CloudCreateViewModel>("DIALOG1_SHOW", out bool? confirmed, owner, null, null);
            CloudCreateViewModel vm = dialogResult.Item2;
            if (confirmed == true)
            {
                Application.Current.ShowProgressDialogTask(async () =>
                {
                    var result = await CloudGetDataByPage(cloudPager.CurrentPageIndex, cloudPager.PageSize);
                    totalCount = result.Total;
                    CloudDataList = new MainCloudDataSortableBindingList(result.List);
                    CloudIsAllItems1Selected = false;
                });
            }
            // The dialog's view model is disposed in its own progress task, whether or not the
            // dialog was confirmed.
            Application.Current.ShowProgressDialogTask(() =>
            {
                vm.TryDispose();
                return Task.CompletedTask;
            });
        }

        private void CloudLoadPage(object obj)
        {
            // Any argument other than LoadPageEventArgs is ignored.
            if (!(obj is LoadPageEventArgs))
            {
                return;
            }

            LoadPageEventArgs args = (LoadPageEventArgs)obj;
            Application.Current.ShowProgressDialogTask(async () =>
            {
                var result = await CloudGetDataByPage(args.PageIndex, args.PageSize);
                totalCount = result.Total;
                CloudDataList = new MainCloudDataSortableBindingList(result.List);
                CloudIsAllItems1Selected = false;
            });
            // Handled is set on the paging event after the load has been started.
            args.Handled = true;
        }

        private void CloudEdit(object obj)
        {

        }

        private void CloudInfo(object obj)
        {
            // The selected row itself is passed to the dialog as the Autofac named parameter
            // "vsPort".
            var item = cloudDataList[cloudDataSelectedIndex];
            Application.Current.OpenNewWindowDialog<CloudInfoWindow, CloudInfoViewModel>("DIALOG1_SHOW", out _, owner, null, new Parameter[] { new NamedParameter("vsPort", item) });
        }

        private void CloudDelete(object obj)
        {
            Application.Current.ShowProgressDialogTask(async () =>
            {
                var ids = new ListOfStrings();
                // Identifies the row by its Name, whereas the batch paths send PortName.
                ids.List.Add(cloudDataList[cloudDataSelectedIndex].Name);
                await rpcClientManager.GetCloudDeviceCommandClient().DeleteVsPortChannelByNamesAsync(new DeleteVsPortChannelByNamesRequest { Names = ids }, cancellationToken: cts.Token.CreateDelayToken()).Ok();

                var result = await CloudGetDataByPage(cloudPager.CurrentPageIndex, cloudPager.PageSize);
                totalCount = result.Total;
                CloudDataList = new MainCloudDataSortableBindingList(result.List);
                CloudIsAllItems1Selected = false;
            }, confirmTask: Application.Current.FindResourceSafe<string>("MSG_Confirm_Delete_Message"), showConfirm: true);
        }

        private void CloudReset(object obj)
        {
            Application.Current.ShowProgressDialogTask(async () =>
            {
                var ids = new ListOfStrings();
                ids.List.Add(cloudDataList[cloudDataSelectedIndex].Name);
                await rpcClientManager.GetCloudDeviceCommandClient().ResetCounter(new ResetCounterRequest { Names = ids }, cancellationToken: cts.Token.CreateDelayToken()).Ok();
            });
        }

        private void CloudMonitoring(object obj)
        {
            var port = cloudDataList[cloudDataSelectedIndex];
            // Opens a non-modal monitoring window, passing the row's port name and device id as
            // named parameters.
            Application.Current.OpenNewWindow<DataMonitoringWindow, DataMonitoringWindowViewModel>(null, new Parameter[] { new NamedParameter("comName", port.PortName), new NamedParameter("deviceName", port.DeviceId) });
        }

        /// <summary>
        /// 选中全部
        /// </summary>
        /// <param name="select">勾选值</param>
        /// <param name="models">目标集合</param>
        private static void CloudSelectAll(bool select, IEnumerable<CloudVsPortViewModel> models)
        {
            foreach (var item in models)
            {
                item.IsSelected = select;
            }
        }

        /// <summary>
        /// 数据加载。
        /// <para></para>
        /// </summary>
        /// <param name="pageIndex">页码。</param>
        /// <param name="pageSize">页大小。</param>
        /// <returns>
        /// 元组（获取的虚拟端口集合，获取的虚拟将集合的长度）。
        /// </returns>
        private Task<(List<CloudVsPortViewModel> List, long Total)> CloudGetDataByPage(int pageIndex, int pageSize)
        {
            // Runs on a pool thread, so callers that await it resume off the UI thread. The query
            // sends the pageIndex and pageSize parameters.
            return Task.Run<(List<CloudVsPortViewModel> List, long Total)>(async () =>
            {
                // Global params are reloaded before every page query, so each new row is built
                // with the current globalParams.
                await LoadGlobalChannelParams();

                // Builds the page request and issues the cloud query.
                var result = await rpcClientManager.GetCloudDeviceCommandClient().QueryVsPortsByPageAsync(new QueryVsPortsByPageRequest { PageIndex = pageIndex, PageSize = pageSize }, cancellationToken: cts.Token.CreateDelayToken());

                long total = result.TotalCount;
                var list = result.Data.Select(i =>
                {
                    // Each row is registered with the LocationManager resolved from the container;
                    // that resolve happens once per row.
                    var item = new CloudVsPortViewModel(i, globalParams);
                    GlobalHelper.Default.AutofacContainerHost.Resolve<LocationManager>().AddChangeLocationComponent(item);
                    return item;
                }).RegisterPropertyChanged((sender, args) =>
                {
                    if (args.PropertyName == nameof(CloudVsPortViewModel.IsSelected))
                    {
                        RaisePropertyChanged(nameof(CloudIsAllItems1Selected));
                    }
                })
                .ToList();

                // The pager's total is written here on the pool thread, before the caller assigns
                // the new list.
                cloudPager.TotalCount = total;
                return (list, total);

            });
        }
        #endregion
    }
}
