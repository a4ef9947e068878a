/*
 * Shows the current version and checks for updates through UpdateManager. An int state drives the
 * window: 0 while checking, 1 when up to date or after a failed check, 2 when a newer optional
 * version exists, and 3 for a forced update. Loading the window starts a check after a one-second
 * delay. The check button restarts a check only from states 1 or 2, and closing is refused while a
 * check runs or during a forced update. A forced update opens the download page, uninstalls the
 * service through ServiceManager and exits the process.
 */
using Common.Abstractions;
using MahApps.Metro.Controls;
using System.Threading.Tasks;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using UICore.Utils;
using Application = System.Windows.Application;
using UICore.Wpf;

namespace UICore.Views
{
    /// <summary>
    /// VersionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VersionWindow : MetroWindow
    {
        private const string LOG_GROUP = "About";

        private readonly UpdateManager updateManager;
        private readonly ISimpleLogger logger;
        private readonly ServiceManager serviceManager;

        /// <summary>
        /// CheckUpdate sets this on whatever thread its continuation runs on, and the button and
        /// closing handlers read it on the UI thread.
        /// </summary>
        private int state;

        public VersionWindow(UpdateManager updateManager,
            ISimpleLogger logger,
            ServiceManager serviceManager)
        {
            InitializeComponent();

            this.updateManager = updateManager ?? throw new ArgumentNullException(nameof(updateManager));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));

            // Starts in the checking state, so the button stays disabled and the window cannot
            // close until the first check finishes.
            state = 0;
            btn_Check.IsEnabled = false;
            txt_CheckedStatus.SetResourceReference(TextBlock.TextProperty, "Version_Version_Check_Update_Checking");
        }

        private void ThisWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.txt_Versaion.Text = GlobalHelper.GetCurrentVersion();

            // The continuation runs on the thread pool rather than the UI thread, which is why
            // CheckUpdate updates its controls through Application.Current.Invoke.
            Task.Delay(1000).ContinueWith(async _ =>
            {
                await CheckUpdate();
            });
        }

        private void btn_Check_Click(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored while a check is running or a forced update is in progress.
            if (state == 0 || state == 3)
            {
                return;
            }
            else if (state == 1 || state == 2)
            {
                state = 0;
                btn_Check.IsEnabled = false;
                txt_CheckedStatus.SetResourceReference(TextBlock.TextProperty, "Version_Version_Check_Update_Checking");
                // The call is not awaited, so the handler returns at once; the result arrives
                // through the state and UI updates inside CheckUpdate.
                CheckUpdate();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Only states 1 and 2 let the window close; states 0 and 3 cancel the close.
            if (state == 1 || state == 2)
            {
                base.OnClosing(e);
            }
            else
            {
                e.Cancel = true;
            }
        }

        async Task CheckUpdate()
        {
            try
            {
                var (result, msg) = await updateManager.CheckUpdate();

                // Each result sets a state: No gives 1, NoWithNew gives 2 and offers the download
                // page, and Yes gives 3 and ends the application.
                switch (result)
                {
                    case UpdateResult.No:
                        {
                            state = 1;
                            Application.Current.Invoke(() =>
                            {
                                btn_Check.IsEnabled = true;
                                txt_CheckedStatus.SetResourceReference(TextBlock.TextProperty, "Version_Version_Check_Update_Newest");
                            });
                            break;
                        }
                    case UpdateResult.NoWithNew:
                        {
                            state = 2;
                            Application.Current.Invoke(() =>
                            {
                                btn_Check.IsEnabled = true;
                                txt_CheckedStatus.Text = msg;
                            });
                            var ret = Application.Current.ShowWindowsConfirm(this, string.Format(Application.Current.FindResourceSafe("Main_Update_Confirm") as string, msg), "");

                            if (ret == MessageBoxResult.OK)
                            {
                                Common.Utils.BrowserExtension.OpenBrowser("https://downloads.example/Download/924.html");
                            }

                            break;
                        }
                    case UpdateResult.Yes:
                        {
                            state = 3;
                            // msg is inserted into the localized forced-update text before the
                            // message box is shown.
                            Application.Current.ShowMainWindowsMessageBox(string.Format(Application.Current.FindResourceSafe("Main_Update_Force") as string, msg));

                            Common.Utils.BrowserExtension.OpenBrowser("https://downloads.example/Download/924.html");
                            serviceManager.Uninstall();
                            Environment.Exit(Common.GlobalConstant.EXITCODE_APP_UPGRADE);
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // A failed check is shown the same way as an up-to-date result, so the user can
                // close the window or try again; the exception is only logged.
                state = 1;
                Application.Current.Invoke(() =>
                {
                    btn_Check.IsEnabled = true;
                    txt_CheckedStatus.SetResourceReference(TextBlock.TextProperty, "Version_Version_Check_Update_Newest");
                });
                logger.Error("Check updates error!", ex, LOG_GROUP);
            }
        }

       

    }
}
