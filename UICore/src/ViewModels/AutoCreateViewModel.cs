/*
 * Scans the network for devices through autoSPManager, lists each device socket as a selectable
 * row, and creates serial ports for the rows the user ticks. Loaded resets autoSPManager.TotalList
 * and starts Rescan. Rescan, AutoCreate and LoadPage each run their work inside a progress dialog
 * owned by the window, and each ends by reloading a page through GetDataByPage, which also updates
 * Pager.TotalCount. IsAllItems1Selected sums up the tick state of the shown rows as true, false or
 * mixed (null). Dispose calls DeleteIpAddressToInterface, then DeleteConnector for each device
 * that the last scan found.
 */
using Common.Abstractions;
using Common.Rpc.Grpc.Device;
using MahApps.Metro.IconPacks;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UICore.Abstractions;
using UICore.Rpc;
using UICore.Wpf;
using UICore.Wpf.Controls;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
	public class AutoCreateViewModel : BaseViewModel
	{

		#region 私有字段

		private readonly RpcClientManager rpcClientManager;
		private readonly ISimpleLogger logger;
		private readonly IAutoSPManager autoSPManager;
		private readonly IBroadcastManager broadcastManager;
		private readonly IUdpSocketDeviceManager udpSocketDeviceManager;
		private readonly Common.Configurations.ConfigHelper configHelper;
		private PageViewMode pager;
		private System.Threading.CancellationTokenSource cts;
		private AutoDataSortableBindingList dataList;
		private long totalCount;
		private int dataSelectedIndex;

		private string notificationText;

		private System.Windows.Window owner;
		/// <summary>
		/// Failure counter shared by all scans. It goes up when AddIpAddress returns false or when
		/// the invalid-address retry fires, and nothing here resets it. So that retry in Rescan
		/// runs at most once per instance, and not at all after any IP failure.
		/// </summary>
		private int i = 0;


		#endregion
		public AutoCreateViewModel(Window owner,RpcClientManager rpcClientManager,
			ISimpleLogger logger,
			IAutoSPManager autoSPManager,
			IBroadcastManager broadcastManager,
			IUdpSocketDeviceManager udpSocketDeviceManager,
            Common.Configurations.ConfigHelper configHelper)
		{

			this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
			this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
			this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
			this.autoSPManager = autoSPManager??throw new ArgumentNullException (nameof(autoSPManager));
			this.broadcastManager = broadcastManager??throw new ArgumentNullException (nameof(broadcastManager));
			this.udpSocketDeviceManager = udpSocketDeviceManager ?? throw new ArgumentNullException(nameof(udpSocketDeviceManager));
			this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
            // TotalCount starts at -1 until GetDataByPage stores the real count from the first
            // page load.
            pager = new PageViewMode() { TotalCount = -1 };
			cts = new System.Threading.CancellationTokenSource();
			NotificationText = Application.Current.FindResourceSafe<string>("AutoCreate_Grid_Info_notification");
		}

		#region 属性

		/// <summary>
		/// 数据列表
		/// </summary>
		public AutoDataSortableBindingList DataList
		{
			get => dataList;
			set => SetProperty(ref dataList, value);
		}

		/// <summary>
		/// 缓冲分页器
		/// </summary>
		public PageViewMode Pager => pager;

		/// <summary>
		/// 选中行索引
		/// </summary>
		public int DataSelectedIndex { get => dataSelectedIndex; set => SetProperty(ref dataSelectedIndex, value); }

		/// <summary>
		/// 提示
		/// </summary>
		public string NotificationText { get => notificationText; set => SetProperty(ref notificationText, value); }
		#endregion

		#region Commands

		/// <summary>
		/// 处理加载的时候委托
		/// </summary>
		public ICommand LoadedCommand
		{
			get
			{
				return new AnotherCommandImplementation(Loaded);
			}
		}

		/// <summary>
		/// 重新扫描
		/// </summary>
		public ICommand RescanCommand
		{
			get
			{
				return new AnotherCommandImplementation(Rescan);
			}
		}

		/// <summary>
		/// 自动创建
		/// </summary>
		public ICommand AutoCreateCommand
		{
			get
			{
				return new AnotherCommandImplementation(AutoCreate);
			}
		}

		/// <summary>
		/// 分页控件跳转页码点击委托
		/// </summary>
		public ICommand LoadPageCommand
		{
			get
			{
				return new AnotherCommandImplementation(LoadPage);
			}
		}

		/// <summary>
		/// 窗口关闭发生的动作
		/// </summary>
		public ICommand ClosingCommand
		{
			get
			{
				return new AnotherCommandImplementation(OnClosing);
			}
		}
		#endregion

		/// <summary>
		/// Maps a socket protocol code to a TerminalType. Any other string, including null, matches
		/// no case and falls back to TcpClient.
		/// </summary>
		private TerminalType strToType(string netType)
		{
			TerminalType type = TerminalType.TcpClient;
			switch (netType)
			{
				case "TCPC":
					type = TerminalType.TcpClient;
					break;
				case "TCPS":
					type = TerminalType.TcpServer;
					break;
				case "UDPC":
					type = TerminalType.UpdClient;
					break;
				case "UDPS":
					type = TerminalType.UdpServer;
					break;
                case "HTPC":
                    type = TerminalType.HttpClient;
                    break;
            }
			return type;
		}

		private void Rescan(object obj)
		{
			// Task.Run moves the call off the caller's thread. The scan itself runs as an async
			// lambda inside the progress dialog owned by this window.
			Task.Run(() =>
			{
				Application.Current.ShowNotMainProgressDialogTask(async () =>
				{
                    bool restart;
                    // The whole scan repeats only when the catch block sets restart. Otherwise one
                    // pass runs.
                    do
                    {
                        restart = false;
                        NotificationText = Application.Current.FindResourceSafe<string>("AutoCreate_Grid_Info_DeviceScaning");
                        await autoSPManager.ScanDevice();
                        foreach (var devinfo in autoSPManager.SearchedDevices)
                        {

                            try
                            {
                                // AddIpAddress returns a bool despite the variable name. On false
                                // the device is logged, counted in i and skipped, so
                                // DevParamsQuerySet is never called for it.
                                var InterfaceName = await autoSPManager.AddIpAddress(devinfo);
                                if (InterfaceName == false)
                                {
                                    logger.Warning("创建临时IP失败", "DefaultInformation");
                                    i++;
                                    continue;
                                }
                                await autoSPManager.DevParamsQuerySet(devinfo);
                                var oldName = devinfo.Name;
                                var socketInfos = devinfo.socketInfos;
                                // devinfo.Name is reassigned for each socket just before that
                                // socket's row is built. For example, a device named "Dev" with
                                // sockets "A" and "B" gets rows built while Name is "Dev-A" and
                                // then "Dev-B", and the device keeps "Dev-B" afterwards. With an
                                // empty name the rows use just "A" and "B". AutoCreate later
                                // compares the text after the last '-' with AutoCreatSPFlag.
                                if (socketInfos.Count > 0)
                                {
                                    foreach (var socket in socketInfos)
                                    {
                                        if (oldName != "")
                                        {
                                            devinfo.Name = $"{oldName}-{socket.SocketName}";
                                        }else
                                        {
                                            devinfo.Name = socket.SocketName;
                                        }
                                        autoSPManager.TotalList.Add(new AutoSpPortViewModel(devinfo,strToType( socket.SocketProtol),""));
                                    }
                                }

                            }
                            catch (Exception ex)
                            {
                                logger.Error("Rescan:", ex, "DefaultError");
                                // Only an exception whose message contains this phrase, raised
                                // while the counter is still zero, triggers the retry. break
                                // leaves the device loop and restart repeats the scan. Any other
                                // exception is logged and the loop goes on with the next device.
                                if( ex.Message .Contains("该请求的地址无效")&& i==0)
                                {
                                    // The retry blocks this worker thread for ten seconds before
                                    // scanning again from the start; ScanDevice empties TotalList, so
                                    // the aborted pass leaves no rows behind.
                                    System.Threading.Thread.Sleep(10000);
                                    i++;
                                    restart = true;
                                    break;
                                }
                            }
                        }
                    } while (restart);
                    NotificationText = Application.Current.FindResourceSafe<string>("AutoCreate_Grid_Info_DeviceScaned");
                    (var resultData,long totalCou) = await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
					totalCount = totalCou;
					DataList=new AutoDataSortableBindingList(resultData) ;
					IsAllItems1Selected = true;
				}, this.owner);
			});

		}

		private void AutoCreate(object obj)
		{
			Task.Run(() =>
			{
				Application.Current.ShowNotMainProgressDialogTask(async () =>
				{
					udpSocketDeviceManager.Clear();
					// Only rows on the current page count. For example, page 3 with a page size of
					// 20 skips 40 rows and takes up to 20. Ticked rows outside that page are
					// ignored.
					var viewData = autoSPManager.TotalList.AsEnumerable().Skip((pager.CurrentPageIndex - 1) * pager.PageSize).Take(pager.PageSize).ToArray();
					var lisDatas = viewData.ToList().FindAll(tx => tx.IsSelected == true);
					// With nothing ticked the method returns silently, with no notification and no
					// message box.
					if (lisDatas.Count == 0)
					{
						return;
					}
					NotificationText = Application.Current.FindResourceSafe<string>("AutoCreate_Grid_Info_Creating");

                    // For each ticked row, the server is asked for existing virtual ports with the
                    // row's MAC. If the text after the last '-' in DevName matches a port's
                    // AutoCreatSPFlag, ignoring case, CreateResult is set to the "existed" text
                    // plus that port's name. For example, "Dev-a" matches flag "A". Names without
                    // '-' are never checked.
                    for(int i = lisDatas .Count-1; i >=0; i--)
                    {
                        var lisdata = lisDatas[i];
                        var vsports = (await rpcClientManager.GetLanDeviceCommandClient().QueryVsPortsByMacAsync(new Common.Rpc.Grpc.Device.QueryVsPortsByMacRequest() { Mac = lisdata.DevMac })).Data.ToList();
                        if (vsports.Count > 0)
                        {
                            var tempName = lisdata.DevName.Split('-');
                            if (tempName.Length > 1)
                            {
                                var ret = vsports.Find(tx => tx.AutoCreatSPFlag.ToUpper() == tempName[tempName.Length - 1].ToUpper());
                                if (ret != null)
                                {
                                    lisdata.CreateResult = $@"{Application.Current.FindResourceSafe<string>("AutoCreate_SP_Existed")}->{ret.Name}";
                                }
                            }

                        }

                    }
					// The whole ticked list goes to CreatSerialPort, including rows just marked as
					// existing.
					await autoSPManager.CreatSerialPort(lisDatas);
                    NotificationText = Application.Current.FindResourceSafe<string>("AutoCreate_Grid_Info_Createsuccess");
                    Application.Current.ShowWindowsMessageBox(Application.Current.FindResourceSafe<string>("AutoCreate_Grid_Info_Createsuccess"), "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    (var resultData, long totalCou) = await GetDataByPage(pager.CurrentPageIndex, pager.PageSize);
					totalCount = totalCou;
					DataList=new AutoDataSortableBindingList(resultData) ;
					// After creation the page is reloaded and every row is unticked.
					IsAllItems1Selected = false;
				}, this.owner);
			});


		}
		private void Loaded(object obj)
		{
			// Replaces TotalList with an empty list before the first scan fills it.
			autoSPManager.TotalList = new AutoDataSortableBindingList();
			Rescan(obj);
		}
		private void LoadPage(object obj)
		{
			// Ignores any argument that is not a LoadPageEventArgs.
			if (!(obj is LoadPageEventArgs))
			{
				return;
			}
			LoadPageEventArgs args = (LoadPageEventArgs)obj;
			Application.Current.ShowNotMainProgressDialogTask(async () =>
			{
				(var resultData, long totalCou) = await GetDataByPage(args.PageIndex, args.PageSize);
				totalCount = totalCou;
				DataList=new AutoDataSortableBindingList(resultData) ;
                IsAllItems1Selected = true;
			}, this.owner);

			args.Handled = true;
		}
        /// <summary>
        /// Three-state summary of the tick state for a header checkbox. The getter returns false
        /// for a missing or empty list, and the shared value when all rows agree. It returns null
        /// when ticks are mixed: for example, rows [true, false, true] give two distinct values, so
        /// null.
        /// </summary>
        public bool? IsAllItems1Selected
        {
            get
            {
                if (DataList == null || !DataList.Any())
                {
                    return false;
                }

                var selectedItems = DataList.Select(item => item.IsSelected).Distinct().ToList();

                if (selectedItems.Count != 1)
                {
                    return null;
                }

                /* check above guarantees this single value exists */
                return selectedItems.Single();
            }
            set
            {
                // A null value is ignored. True or false is applied to every row in DataList, and
                // the change is then raised so the header refreshes.
                if (value.HasValue)
                {
                    SelectAll(value.Value, DataList);
                    RaisePropertyChanged(nameof(IsAllItems1Selected));
                }
            }
        }
        private static void SelectAll(bool select, IEnumerable<AutoSpPortViewModel> models)
        {
            foreach (AutoSpPortViewModel t in models)
            {
                t.IsSelected = select;
            }
        }

        /// <summary>
        /// Fetches one page on a pool thread, stores the total in pager as a side effect, and
        /// returns the rows as a list together with the total count. Callers copy that count into
        /// totalCount themselves.
        /// </summary>
        private Task<(List<AutoSpPortViewModel>, long)> GetDataByPage(int pageIndex, int pageSize)
		{
			return Task.Run(async () =>
			{
				(var resultData, long totalCou) = await autoSPManager.GetVsPortsByPage(pageIndex, pageSize);
				pager.TotalCount = totalCou;
				return (resultData.ToList(), totalCou);
			});
		}
		#region IDisposable
		protected override void Dispose(bool disposing)
		{
			// Cleanup runs once, guarded by the base class's disposedValue, and only when
			// disposing is true. It walks the SearchedDevices left by the most recent scan.
			if (!disposedValue)
			{
				if (disposing)
				{
					// private开头的需要手动移除
                    autoSPManager.DeleteIpAddressToInterface("");

                    foreach (var ipaddr in autoSPManager.SearchedDevices)
                    {
                        udpSocketDeviceManager.DeleteConnector(ipaddr);
                    }
                }

			}
			base.Dispose(disposing);
		}
		#endregion
		#region 处理关闭前事件
		private void OnClosing(object obj)
		{
			// Closing always sets DialogResult to true, whether or not anything was created.
			owner.DialogResult = true;

        }
		#endregion
	}
}
