/*
 * Code-behind for the cloud-mode main window. It takes its services through the constructor,
 * subscribes to update-check events and hands them to MainWindow's shared update display, and
 * handles the toolbar buttons. The User, Config and SettingNew buttons open their own context
 * menus, while the Setting and Version buttons open modal dialogs owned by this window. Logout
 * runs behind a named switch in GlobalHelper, so only one logout proceeds until that switch is
 * closed again.
 */
using Common.Abstractions;
using Common.Configurations;
using Prism.Events;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using UICore.Events;
using UICore.Utils;
using UICore.ViewModels;
using UICore.Views;
using UICore.Wpf;

namespace UICore
{
    /// <summary>
    /// CloudMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloudMainWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// These are set only by the service constructor; the parameterless constructor leaves
        /// every one of them null.
        /// </summary>
        private readonly IRpcModeManager modeManager;
        private readonly IUserManager userManager;
        private readonly ConfigHelper configHelper;
        private readonly ISimpleLogger logger;
        private readonly ServiceManager serviceManager;
        private readonly UpdateCheckedEvent updateEvent;

        /// <summary>
        /// Loads the XAML. The service constructor chains here through this(), so named controls
        /// such as badged_Config exist before any field is set or an update event can arrive.
        /// </summary>
        public CloudMainWindow()
        {
            this.InitializeComponent();
        }

        public CloudMainWindow(
            IRpcModeManager modeManager,
            IUserManager userManager,
            ConfigHelper configHelper,
            ISimpleLogger logger,
            IEventAggregator eventAggregator,
            ServiceManager serviceManager
            ) : this()
        {
            // Each dependency is checked for null, so a missing registration fails when the window
            // is constructed rather than on first use.
            this.modeManager = modeManager ?? throw new ArgumentNullException(nameof(modeManager));
            this.userManager = userManager ??
                               throw new ArgumentNullException(nameof(userManager));
            this.configHelper = configHelper ??
                               throw new ArgumentNullException(nameof(configHelper));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            // Update notices as MainWindow shows them; OnClosed unsubscribes.
            updateEvent = eventAggregator.GetEvent<UpdateCheckedEvent>();
            // ThreadOption.UIThread delivers the event on the dispatcher because the handler
            // changes controls. Passing false makes Prism hold only a weak reference, so the
            // subscription alone does not keep a closed window alive.
            updateEvent.Subscribe(ShowUpdate, ThreadOption.UIThread, false);
            this.Icon = BitmapFrame.Create(
                new Uri(@"pack://application:,,,/UICore;component/Wpf/Resources/logo.png",
                    UriKind.RelativeOrAbsolute));
            // Appends the assembly's informational version to the title set in XAML. With a title
            // of "LanraBex" and version 1.2.3 this gives "LanraBex V1.2.3".
            this.Title = this.Title + " V" + GlobalHelper.GetCurrentVersion();

        }

        protected override void OnClosed(EventArgs e)
        {
            // The null-conditional covers a window built with the parameterless constructor, where
            // no subscription was made.
            updateEvent?.Unsubscribe(ShowUpdate);
            base.OnClosed(e);
        }

        /// <summary>
        /// Passes this window's badge, tooltip and version menu controls to the static
        /// MainWindow.ShowUpdate, so both windows render an update notice the same way.
        /// </summary>
        private void ShowUpdate(UpdateCheckedEventArgs e) =>
            MainWindow.ShowUpdate(e, logger, serviceManager, badged_Config, badged_Config_Tooltip, badged_Config_TooltipL, badged_Config_TooltipR, menuIcon_Version);

        /// <summary>
        /// Right-clicking a row selects it before the row menu opens, so the menu acts on that row.
        /// </summary>
        private void dgData_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = (DataGrid)sender;
            // Hit-tests the pointer position relative to the grid. Because this is the tunnelling
            // Preview event, it runs before the DataGrid's own right-click handling.
            grid.SelectedItem = CloudSerialDeviceTransparentNewWindow.GetElementFromPoint(grid, e.GetPosition(grid));
        }
        #region 修改

        /// <summary>
        /// User按钮修改
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUser_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // A left click opens the button's own ContextMenu. PlacementTarget anchors the popup
            // to the button, and Handled stops the click from bubbling further.
            var cmenu = button.ContextMenu;
            cmenu.PlacementTarget = button;
            cmenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// 点击Logout转到登录界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_logout_Click(object sender, RoutedEventArgs e)
        {
            // Any answer but OK in the localized confirmation ends the logout here, before the
            // switch is touched.
            if (MessageBoxResult.OK != Application.Current.ShowWindowsConfirm(Application.Current.FindResourceSafe<string>("Msg_Logout_Acknowledgement"), ""))
            {
                return;
            }
            // SetSwitch works as a test-and-set. The first click returns true and turns the flag
            // on; any further click returns false and does nothing until CloseSwitch resets the
            // flag.
            if (GlobalHelper.Default.SetSwitch("Logout_Flag"))
            {
                Application.Current.ShowProgressDialogTask(
                    task: () =>
                    {
                        // Logout runs inside the progress dialog's task. Window changes are sent
                        // back through Application.Current.Invoke because windows belong to the UI
                        // thread.
                        this.userManager.Logout();
                        Application.Current.Invoke(() =>
                        {
                            foreach (var item in Application.Current.Windows)
                            {
                                // Any open data monitoring windows are closed before the login
                                // window is opened.
                                if (item is DataMonitoringWindow)
                                {
                                    (item as Window).Close();
                                }
                            }
                            Application.Current.OpenNewMainWindow<LoginWindow, LoginViewModel>();
                        });
                        // The work above is synchronous, so an already completed task is returned.
                        return Task.CompletedTask;
                    },
                    errAction: (ex, err) =>
                    {
                        // The switch is reset when the logout fails, so the user can try again;
                        // on success the next login resets it (RpcUserManager.AddLoggedUser).
                        GlobalHelper.Default.CloseSwitch("Logout_Flag");
                    });
            }
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            // This uses the same menu-opening pattern as btnUser_Click.
            var cmenu = button.ContextMenu;
            cmenu.PlacementTarget = button;
            cmenu.IsOpen = true;
            e.Handled = true;
        }

        private void btnSettingNew_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            var cmenu = button.ContextMenu;
            cmenu.PlacementTarget = button;
            cmenu.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// 点击设置按钮，新开界面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            // Opens SettingWindow modally under the DIALOG1_SHOW dialog key, with this window as
            // owner; the dialog result is not used.
            Application.Current.OpenNewWindowDialog<SettingWindow, SettingWindowViewModel>(GlobalConstant.DIALOG1_SHOW, out var dialogResult, this);
        }

        private void btnVersion_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.OpenNewWindowDialog<VersionWindow, SettingWindowViewModel>(GlobalConstant.DIALOG1_SHOW, out var dialogResult, this);
        }
        #endregion

    }
}
