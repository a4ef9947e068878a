/*
 * Drives the startup window. Once the window loads it waits three seconds and then, on a
 * thread-pool task, makes sure an app mode is chosen, waits for the RPC service to connect, and
 * opens the main window for the mode. The mode comes from the first line of the cached "mode"
 * file, or from a SwitchModeWindow dialog on first run. A refused dialog adds a numbered error
 * line to a StringBuilder. Collected errors and exceptions are logged as fatal and shown in a
 * message box, and then the startup window is closed. UI work goes through
 * Application.Current.Invoke, and RunningText reports each stage.
 */
using Autofac;
using Autofac.Core;
using Common.Abstractions;
using Common.Configurations;
using Common.Utils;
using MaterialDesignThemes.Wpf;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using UICore.Rpc;
using UICore.Utils;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    public class StartingViewForWindowModel : BaseViewModel
    {
        private const string LOG_GROUP = "starting";
        private readonly Window owner;
        private readonly ISimpleLogger logger;
        private readonly ConfigHelper configHelper;
        private readonly CacheFilesHelper cacheFilesHelper;
        private readonly ServiceManager serviceManager;
        private readonly IRpcModeManager modeManager;
        private readonly RpcClientManager rpcClientManager;

        /// <summary>
        /// The initial status text is looked up while the view model is constructed, so
        /// Application.Current must already exist.
        /// </summary>
        private string runningText = (string)Application.Current.FindResourceSafe("Starting_Window_Initializing");

        public StartingViewForWindowModel(Window owner, ISimpleLogger logger, ConfigHelper configHelper,
                                          CacheFilesHelper cacheFilesHelper,
                                          ServiceManager serviceManager, IRpcModeManager modeManager, RpcClientManager rpcClientManager)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
            this.cacheFilesHelper = cacheFilesHelper ?? throw new ArgumentNullException(nameof(cacheFilesHelper));
            this.serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            this.modeManager = modeManager ?? throw new ArgumentNullException(nameof(modeManager));
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
        }


        #region Properties

        public string RunningText
        {
            get => runningText;
            set => SetProperty(ref runningText, value);
        }

        /// <summary>
        /// The progress bar shows no real progress: its value is fixed at 0 and it is always
        /// indeterminate.
        /// </summary>
        public double ProgressValue => 0d;

        public bool ProgressIndeterminate => true;

        #endregion

        #region Commands

        public ICommand LoadedCommand =>
            new AnotherCommandImplementation(Loaded);

        private async void Loaded(object e)
        {
            // The command parameter must be RoutedEventArgs whose Source is the starting window,
            // or the casts throw.
            var startingWindow = (Window)((RoutedEventArgs)e).Source;

            // The checks start about three seconds after the window loads.
            await Task.Delay(3000);

            // The task is not awaited, so Loaded returns at once. Failures inside it are handled
            // by the catch below.
            Task.Run(() =>
            {
                RunningText = (string)Application.Current.FindResourceSafe("Starting_Window_Checking_Components");
                var sb = new StringBuilder();
                // index numbers the error lines, so the first failure is written as "1:" followed
                // by the message.
                var index = 0;
                try
                {
                    CheckSelectedModeFirstTime(sb, ref index);

                    // The builder is non-empty only when the first-run mode dialog did not return
                    // true.
                    if (sb.Length > 0)
                    {
                        var msg = sb.ToString();
                        logger.Fatal("Some components missing.", new(Environment.NewLine + msg), LOG_GROUP);
                        Application.Current.ShowMainWindowsMessageBox(msg, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        CloseWithResult(startingWindow, false);
                        return;
                    }

                    // An unregistered connection after the timeout throws here and is handled by
                    // the catch, which shows ex.Message.
                    WaitConnectService();
                }
                catch (Exception ex)
                {
                    logger.Fatal($"check components failed!", ex, LOG_GROUP);
                    Application.Current.ShowMainWindowsMessageBox(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    CloseWithResult(startingWindow, false);
                    return;
                }

                // This is reached only when a mode is set and the service connection is
                // registered.
                RunningText = (string)Application.Current.FindResourceSafe("Starting_Window_Finished");
                CloseWithResult(startingWindow, true);
            });
        }

        /// <summary>
        /// On success, the next main window is chosen by switch: cloud opens LoginWindow, LAN opens
        /// MainWindow, and otherwise TestWindow opens. The starting window is closed here only on
        /// failure. Both paths run on the UI thread through Invoke.
        /// </summary>
        private static void CloseWithResult(Window startingWindow, bool result)
        {
            if (result)
            {
                Application.Current.Invoke(() =>
                {
                    if (GlobalHelper.Default.CheckSwitch("CLOUD_APP_MODE"))
                    {
                        Application.Current.OpenNewMainWindow<Views.LoginWindow, LoginViewModel>();
                    }
                    else if (GlobalHelper.Default.CheckSwitch("LAN_APP_MODE"))
                    {
                        Application.Current.OpenNewMainWindow<MainWindow, MainWindowViewModel>();
                    }
                    else
                    {
                        Application.Current.OpenNewMainWindow<TestWindow, EmptyViewModel>();
                    }
                });
            }
            else
            {
                Application.Current.Invoke(() =>
                {
                    startingWindow.Close();
                });
            }
        }

        private void CheckSelectedModeFirstTime(StringBuilder sb, ref int index)
        {
            // A cached mode skips the dialog, and files[0] is the mode that gets applied.
            var files = cacheFilesHelper.ReadAllFileLine("mode");
            if (files.Any())
            {
                modeManager.ChangeAppMode(files[0], false, false);
            }
            else
            {
                // The dialog is shown on the UI thread through Invoke, and its DialogResult is
                // returned to this worker thread.
                var res = Application.Current.Invoke(() =>
                {
                    Application.Current.OpenNewWindowDialog<UICore.Views.SwitchModeWindow, EmptyViewModel>(out bool? dialogResult, owner,
                        new Parameter[]
                        {
                            new NamedParameter("firstRun", true),
                        });
                    return dialogResult;
                });
                // Only true counts as success. False and null both add an error line.
                if (res == true)
                {
                    return;
                }
                else
                {
                    // AppendFormat writes "1:" followed by the Error_SwitchMode text, and
                    // AppendLine ends that line.
                    sb.AppendFormat("{0}:{1}", ++index, (string)Application.Current.FindResourceSafe("Error_SwitchMode"));
                    sb.AppendLine();
                }
            }
        }

        /// <summary>
        /// Polls once a second until the client reports registered events, for about 30 seconds in
        /// all. A mode switch stops the service (switch_mode), so a missing or stopped service is
        /// started, as StartingViewModel does; it is checked on every poll because the service
        /// stops a moment after the switch and its status is read every few seconds.
        /// </summary>
        private void WaitConnectService()
        {
            RunningText = (string)Application.Current.FindResourceSafe("Starting_Connecting_Service");
            // The token source cancels itself after 30 seconds, and it is only checked, never
            // passed to a call.
            var cancellationTokenSource = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(30));
            if (!rpcClientManager.EventRegisted)
            {
                // SkipCurrentPingLoop is called once, before polling starts, and only when events
                // are not yet registered.
                rpcClientManager.SkipCurrentPingLoop();
            }
            while (!rpcClientManager.EventRegisted)
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    // The timeout is checked at the start of each pass, after the loop condition.
                    // A registration that happens during the last sleep therefore still ends the
                    // loop without this exception.
                    throw new Exception("can not connected to lanrabex service.");
                }
                if (serviceManager.Status == ServiceStatus.NotFound || serviceManager.Status == ServiceStatus.Stopped)
                {
                    serviceManager.Start();
                }
                // With one-second sleeps, the loop makes roughly 30 passes before the timeout.
                System.Threading.Thread.Sleep(1000);
            }
        }
        #endregion
    }
}
