/*
 * Hosts the main window: its dependency-injecting constructor checks its services, subscribes to
 * the update-checked event, and sets the window icon and a title carrying the current version.
 * Button handlers ask before switching to cloud mode, open context menus and settings or version
 * dialogs, and select the right-clicked grid row. Update notices pass to a static helper that
 * either forces an upgrade and exits the process, or marks the settings button with a badge and
 * tooltip. The subscription is removed when the window closes.
 */
using Autofac;
using Common.Abstractions;
using Common.Configurations;
using Common.Utils;
using MaterialDesignThemes.Wpf;
using MahApps.Metro.Controls;
using Prism.Events;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using UICore.Views;
using UICore.ViewModels;
using UICore.Events;
using UICore.Wpf;
using UICore.Utils;

namespace UICore
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private readonly ISimpleLogger logger;
        private readonly UpdateCheckedEvent updateEvent;
        private readonly IRpcModeManager modeManager;
        private readonly ServiceManager serviceManager;
        private readonly ConfigHelper configHelper;

        /// <summary>
        /// Only loads the XAML tree; the dependency constructor chains here through this() so named
        /// controls exist before any field or handler uses them.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        public MainWindow(ISimpleLogger logger,
            IRpcModeManager modeManager,
            IEventAggregator eventAggregator,
            ServiceManager serviceManager,
            ConfigHelper configHelper) : this()
        {
            this.logger = logger
                ?? throw new ArgumentNullException(nameof(logger));
            this.modeManager = modeManager 
                ?? throw new ArgumentNullException(nameof (modeManager));
            this.serviceManager = serviceManager
                ?? throw new ArgumentNullException(nameof(serviceManager));
            this.configHelper = configHelper
                ?? throw new ArgumentNullException(nameof(configHelper));
            updateEvent = eventAggregator.GetEvent<UpdateCheckedEvent>();
            // Prism delivers the event on the UI thread, and passing false holds this handler only
            // weakly, so the event alone does not keep the window alive.
            updateEvent.Subscribe(ShowUpdate, ThreadOption.UIThread, false);

            Icon = BitmapFrame.Create(new Uri("pack://application:,,,/UICore;component/Wpf/Resources/logo.png"));
            Title = Title + " V" + GlobalHelper.GetCurrentVersion();
        }
        protected override void OnClosed(EventArgs e)
        {
            // Stops update notices from reaching a window that has already closed.
            updateEvent.Unsubscribe(ShowUpdate);
            base.OnClosed(e);
        }

        private void btnUser_Click(object sender, RoutedEventArgs e)
        {
            // Any answer but OK abandons the switch with nothing changed.
            var re = Application.Current.ShowWindowsConfirm(Application.Current.FindResourceSafe<string>("Msg_Switch_Cloud_Mode_Acknowledgement"));
            if (re != MessageBoxResult.OK) return;
            // Proceeds only when SetSwitch returns true; the flag is released only by the error
            // callback below.
            if (GlobalHelper.Default.SetSwitch("Login_Flag"))
            {
                Application.Current.ShowProgressDialogTask(() =>
                {
                    modeManager.ChangeToCloudMode(force_util_success: false, show_error_message: true);
                    // Window operations are marshalled onto the application dispatcher, since the
                    // mode change runs inside the progress-dialog task.
                    Application.Current.Invoke(() =>
                    {
                        var allResource = Application.Current.Windows;
                        // Open monitoring windows are closed before the starting window takes over
                        // as main window.
                        foreach (Window res in allResource)
                        {
                            if (res is DataMonitoringWindow w && w != null)
                            {
                                w.Close();
                            }
                        }
                        Application.Current.OpenNewMainWindow<StartingWindow, StartingViewForWindowModel>();
                    }, DispatcherPriority.Normal)
                            ;
                    // All work above runs synchronously, so an already finished task is returned.
                    return Task.CompletedTask;
                }, null, null, null, null, (ex, err) =>
                {
                    // On failure the flag is cleared so the user can try the switch again.
                    GlobalHelper.Default.CloseSwitch("Login_Flag");
                }
                    );
            }
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var cm = btn.ContextMenu;
            // Anchors the context menu to the clicked button and opens it on a left click; marking
            // the event handled stops further routing.
            cm.PlacementTarget = btn;
            cm.IsOpen = true;
            e.Handled = true;
        }

        /// <summary>
        /// Passes this window's own badge, tooltip and menu-icon controls to the shared static
        /// helper.
        /// </summary>
        private void ShowUpdate(UpdateCheckedEventArgs e) =>
            ShowUpdate(e, logger, serviceManager, badged_Config, badged_Config_Tooltip, badged_Config_TooltipL, badged_Config_TooltipR, menuIcon_Version);

        /// <summary>
        /// Shared with CloudMainWindow, which has the same badge, tooltip and version menu icon.
        /// </summary>
        internal static void ShowUpdate(UpdateCheckedEventArgs e, ISimpleLogger logger, ServiceManager serviceManager, Badged badged_Config,
            UIElement badged_Config_Tooltip, TextBlock badged_Config_TooltipL, TextBlock badged_Config_TooltipR, UIElement menuIcon_Version)
        {
            logger.Information($"Find a newer version {e.Version}.It's a {e.Advice} version.");
            switch (e.Advice)
            {
                case UpdateAdvice.Major:
                    {
                        // The localized text takes the new version as its format argument.
                        Application.Current.ShowMainWindowsMessageBox(string.Format((string)Application.Current.FindResourceSafe("Main_Update_Force"), e.Version));
                        BrowserExtension.OpenBrowser("https://www.vendor.example/Download/924.html");
                        // The service is uninstalled before Environment.Exit ends the process with
                        // the upgrade exit code, so the break below is never reached.
                        serviceManager.Uninstall();
                        Environment.Exit(Common.GlobalConstant.EXITCODE_APP_UPGRADE);
                        break;
                    }
                // Every advice value other than Major only shows the badge and tooltip.
                case UpdateAdvice.Minor:
                default:
                    {
                        // Invoked on the dispatcher because callers of this static helper may not
                        // already be on the UI thread.
                        Application.Current.Invoke(() =>
                        {
                            badged_Config_Tooltip.Visibility = Visibility.Visible;
                            menuIcon_Version.Visibility = Visibility.Visible;
                            badged_Config.SetResourceReference(Badged.BadgeProperty, "Main_Settings_ContextMenu_Badged");
                            // Only Minor reaches this arm, so it picks the recommend key; any
                            // other value falls back to the key "unknown".
                            var key = e.Advice switch
                            {
                                UpdateAdvice.Major => "Main_Settings_ContextMenu_Badged_Tooltip_Force",
                                UpdateAdvice.Minor => "Main_Settings_ContextMenu_Badged_Tooltip_Recommond",
                                _ => "unknown"
                            };
                            Application.Current.TryFindResourceSafe(key, out _);
                            // A resource reference rather than a copied string, so the text
                            // follows later changes to that resource.
                            badged_Config_TooltipL.SetResourceReference(TextBlock.TextProperty, key);
                            // For version 2.1.0 the right half of the tooltip reads "_2.1.0".
                            badged_Config_TooltipR.Text = "_" + e.Version;
                        }, DispatcherPriority.Normal);                        
                        break;
                    }
            }
        }
        private void btnSettingNew_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            var cm = btn.ContextMenu;
            cm.PlacementTarget = btn;
            cm.IsOpen = true;
            e.Handled = true;
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            // Opens the settings dialog with this window as owner; the returned result is not
            // used.
            Application.Current.OpenNewWindowDialog<SettingWindow, SettingWindowViewModel>("DIALOG1_SHOW", out var result, this, null, null);
        }
        private void btnVersion_Click(object sender, RoutedEventArgs e)
        {
            // The version dialog reuses the settings view model.
            Application.Current.OpenNewWindowDialog<VersionWindow, SettingWindowViewModel>("DIALOG1_SHOW", out var result, this, null, null);
        }

        /// <summary>
        /// Right-clicking a row selects it before the row menu opens, so the menu acts on that row.
        /// </summary>
        private void dgData_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = (DataGrid)sender;
            // Whatever GetElementFromPoint returns for the click position becomes the grid's
            // selection.
            grid.SelectedItem = CloudSerialDeviceTransparentNewWindow.GetElementFromPoint(grid, e.GetPosition(grid));
        }
    }
}
