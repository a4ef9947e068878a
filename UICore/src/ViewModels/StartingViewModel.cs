/*
 * Runs the startup sequence behind the starting window. When the window's Loaded command fires, it
 * waits three seconds and then starts a background task. That task deletes the files listed in the
 * "update" cache and offers or forces an upgrade. It then checks prerequisites, starts the service
 * if it is absent or stopped, waits for the RPC client to register events, and may auto-login. The
 * task reports progress by setting RunningText from the worker thread. Each return inside the task
 * is preceded by CloseWithResult, which sets DialogResult on the UI thread: true only when every
 * step passes. The check helpers share one StringBuilder and a running index so their messages
 * form one numbered list.
 */
using Autofac;
using Common;
using Common.Abstractions;
using Common.AutoUpdate;
using Common.AutoUpdate.Configurations;
using Common.Configurations;
using Common.Utils;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UICore.Rpc;
using UICore.Utils;
using UICore.Views;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;
using Application = System.Windows.Application;
using Console = System.Console;

namespace UICore.ViewModels
{
    public class StartingViewModel : BaseViewModel
    {
        private const string LOG_GROUP = "starting";
        private readonly Window owner;
        private readonly UpdateServiceAPI updateServiceAPI;
        private readonly ISimpleLogger logger;
        private readonly ConfigHelper configHelper;
        private readonly CacheFilesHelper cacheFilesHelper;
        private readonly ServiceManager serviceManager;
        private readonly IRpcModeManager modeManager;
        private readonly RpcClientManager rpcClientManager;
        private readonly IUserManager userManager;

        /// <summary>
        /// Read from application resources when the view model is built, so the window shows this
        /// text before Loaded starts any work.
        /// </summary>
        private string runningText = Application.Current.FindResourceSafe("Starting_Window_Initializing").As<string>();
        private double progressValue;
        /// <summary>
        /// Starts as true, so the bar runs without a known amount of work.
        /// </summary>
        private bool progressIndeterminate = true;

        public StartingViewModel(Window owner,
            UpdateServiceAPI updateServiceAPI,
            ISimpleLogger logger,
            ConfigHelper configHelper,
            CacheFilesHelper cacheFilesHelper,
            ServiceManager serviceManager,
            IRpcModeManager modeManager,
            RpcClientManager rpcClientManager,
            IUserManager userManager)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.updateServiceAPI = updateServiceAPI ?? throw new ArgumentNullException(nameof(updateServiceAPI));
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
            this.cacheFilesHelper = cacheFilesHelper ?? throw new ArgumentNullException(nameof(cacheFilesHelper));
            this.serviceManager = serviceManager ?? throw new ArgumentNullException(nameof(serviceManager));
            this.modeManager = modeManager ?? throw new ArgumentNullException(nameof(modeManager));
            this.rpcClientManager = rpcClientManager ?? throw new ArgumentNullException(nameof(rpcClientManager));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
        }

        /// <summary>
        /// Each setter goes through SetProperty so bindings refresh; these are assigned from the
        /// worker task, not only from the UI thread.
        /// </summary>
        public string RunningText { get => runningText; set => SetProperty(ref runningText, value); }
        public double ProgressValue { get => progressValue; set => SetProperty(ref progressValue, value); }
        public bool ProgressIndeterminate { get => progressIndeterminate; set => SetProperty(ref progressIndeterminate, value); }

        public ICommand LoadedCommand
        {
            get
            {
                // Each read of the getter builds a new command instance wrapping Loaded.
                return new AnotherCommandImplementation(Loaded);
            }
        }

        /// <summary>
        /// Async void, so the command returns at the first await. The task started below is
        /// discarded with _, so only the try blocks inside it deal with failures.
        /// </summary>
        private async void Loaded(object e)
        {
            // The command parameter must be RoutedEventArgs whose Source is the starting window,
            // or this cast throws before any work begins.
            Window startingWindow = (Window)((RoutedEventArgs)e).Source;
            await Task.Delay(3000);

            // Everything below runs on a thread-pool thread. Window closing and the mode dialog
            // are pushed back to the dispatcher through Application.Current.Invoke.
            _ = Task.Run(async () =>
            {
                RunningText = Application.Current.FindResourceSafe("Starting_Window_Checking_Update").As<string>();

                // Paths recorded in the "update" cache are deleted one at a time; a failing delete
                // is only logged as a warning and the loop goes on.
                foreach (var item in cacheFilesHelper.ReadAllFileLine("update"))
                {
                    try
                    {
                        File.Delete(item);
                    }
                    catch (Exception ex)
                    {
                        logger.Warning("Delete temp file failed " + item, LOG_GROUP, ex);
                    }
                }
                // The list is cleared even when some deletes failed, so those paths are not tried
                // again on the next start.
                cacheFilesHelper.ClearFile("update");

                try
                {
                    logger.Verbose("read update config", LOG_GROUP);
                    // A missing config yields null; the ?? true checks then treat updates as
                    // enabled, and apiPath stays null.
                    UpdateConfig updateConfigSetting = await configHelper.GetJsonFileConfigAsync<UpdateConfig>("update");
                    logger.Verbose($"read update config {updateConfigSetting?.Enable ?? true}", LOG_GROUP);
                    if (updateConfigSetting?.Enable ?? true)
                    {
                        string apiPath = updateConfigSetting?.ApiPath;
                        string version = GlobalHelper.GetCurrentVersion();

                        logger.Verbose("check update " + version, LOG_GROUP);
                        // The request sends the version with a "v" prefix, e.g. "1.2.3" becomes
                        // "v1.2.3", while the comparisons below use the bare version.
                        var r = await updateServiceAPI.CheckUpdate(apiPath, "v" + version);
                        // A null result means no update information; startup simply goes on to the
                        // component checks.
                        if (r != null)
                        {
                            logger.Verbose("checked update " + r.Version, LOG_GROUP);
                            if (UpdateServiceAPI.CheckVersionNewer(r.VersionNum, version))
                            {
                                // When this returns true the upgrade is forced: the user only sees
                                // a notice, and startup ends with the window closed as false.
                                if (UpdateServiceAPI.CheckIfDownload(r.Advice, r.VersionNum, version, false))
                                {
                                    Application.Current.ShowWindowsMessageBox(startingWindow, string.Format(Application.Current.FindResourceSafe("Main_Update_Force").As<string>(), r.VersionNum), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    BrowserExtension.OpenBrowser("https://www.vendor.example/Download/924.html");
                                    Environment.ExitCode = Common.GlobalConstant.EXITCODE_APP_UPGRADE;
                                    // Closing here does not stop this task by itself, so the task
                                    // returns right after asking the window to close.
                                    CloseWithResult(startingWindow, false);
                                    return;
                                }
                                else
                                {
                                    // Optional upgrade: only OK opens the download page and ends
                                    // startup; any other answer falls through to the component
                                    // checks.
                                    if (Application.Current.ShowWindowsConfirm(startingWindow, string.Format(Application.Current.FindResourceSafe("Main_Update_Confirm").As<string>(), r.VersionNum), "") == MessageBoxResult.OK)
                                    {
                                        BrowserExtension.OpenBrowser("https://www.vendor.example/Download/924.html");
                                        Environment.ExitCode = Common.GlobalConstant.EXITCODE_APP_UPGRADE;
                                        CloseWithResult(startingWindow, false);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading config or checking versions is logged, and startup
                    // still continues.
                    logger.Error("update failed!", ex, LOG_GROUP);
                }

                RunningText = Application.Current.FindResourceSafe("Starting_Window_Checking_Components").As<string>();
                StringBuilder components = new StringBuilder();
                // Shared counter for numbering messages; each check pre-increments it, so the
                // first message is numbered 1.
                int missComponentsIndex = 0;
                try
                {
                    // All three checks run before the result is judged. For example, if the UUID
                    // check fails and the vsport install returns -1, the text holds a "1:" line
                    // and a "2:" line, both shown at once.
                    CheckWMIC(components, ref missComponentsIndex);
                    CheckVirtualPort(components, ref missComponentsIndex);
                    CheckSelectedModeFirstTime(components, ref missComponentsIndex);

                    if (components.Length > 0)
                    {
                        string text = components.ToString();

                        logger.Fatal("Some components missing.", new Exception(Environment.NewLine + text), LOG_GROUP);
                        Application.Current.ShowMainWindowsMessageBox(text, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        CloseWithResult(startingWindow, false);
                        return;
                    }

                    // Reached only when the first three checks added nothing; it may start the
                    // service before the connection wait.
                    CheckServiceStatus(components, ref missComponentsIndex);

                    if (components.Length > 0)
                    {
                        string text = components.ToString();

                        logger.Fatal("Some components missing.", new Exception(Environment.NewLine + text), LOG_GROUP);
                        Application.Current.ShowMainWindowsMessageBox(text, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        CloseWithResult(startingWindow, false);
                        return;
                    }

                    // Blocks this worker thread for up to about 30 seconds. On timeout it throws,
                    // and the catch below shows ex.Message and closes the window as false.
                    WaitConnectService();
                }
                catch (Exception ex)
                {
                    logger.Fatal("check components failed!", ex, LOG_GROUP);
                    Application.Current.ShowMainWindowsMessageBox(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    CloseWithResult(startingWindow, false);
                    return;
                }

                RunningText = Application.Current.FindResourceSafe("Starting_Window_Finished").As<string>();

                // Auto-login runs only when this switch is on. Its failure is logged but does not
                // stop the window from closing as true.
                if (GlobalHelper.Default.CheckSwitch("CLOUD_APP_MODE"))
                {
                    try
                    {
                        ILoggedUser user = await rpcClientManager.GetUserCommandClient().AutoLoginGetCurrentUserAsync();
                        if (user != null)
                        {
                            userManager.AddLoggedUser(user);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("auto login failed!", ex, LOG_GROUP);
                    }
                }

                CloseWithResult(startingWindow, true);

            });
        }

        /// <summary>
        /// Called from the worker task, so the work is marshalled to the dispatcher. DialogResult
        /// is set before Close so the code that showed the dialog receives the result.
        /// </summary>
        private static void CloseWithResult(Window startingWindow, bool result)
        {
            Application.Current.Invoke(() =>
            {
                startingWindow.DialogResult = result;
                startingWindow.Close();
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Adds one numbered message when GetMachineUUIDSupported reports false; it adds nothing
        /// otherwise.
        /// </summary>
        private void CheckWMIC(StringBuilder sb, ref int index)
        {
            if (!EnvironmentExtension.GetMachineUUIDSupported())
            {
                sb.AppendFormat("{0}:{1}", ++index, Application.Current.FindResourceSafe("Error_NotFound_WMIC").As<string>());
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Installs vsport only when it is not already installed. A result of 0 is success, -1 maps
        /// to the not-found message, and any other nonzero code maps to the install-failed message.
        /// </summary>
        private void CheckVirtualPort(StringBuilder sb, ref int index)
        {
            int returncode;
            if (!VirtualTranHelper.CheckVSportInstalled())
            {
                RunningText = Application.Current.FindResourceSafe("Starting_Installing_Vsport").As<string>();
                returncode = VirtualTranHelper.InstallVSport(false);
            }
            else
            {
                returncode = 0;
            }

            // Any nonzero code is logged as fatal with its number before it is mapped to a user
            // message below.
            if (returncode != 0)
            {
                logger.Fatal($"install vsport with error {returncode}", new Exception("install vsport"), LOG_GROUP);
            }

            if (returncode == 0)
            {
                // Also logged when vsport was already installed, since returncode is set to 0 in
                // that case.
                logger.Verbose("install vsport", LOG_GROUP);
            }
            else if (returncode == -1)
            {
                sb.AppendFormat("{0}:{1}", ++index, Application.Current.FindResourceSafe("Error_NotFound_VSPort").As<string>());
                sb.AppendLine();
            }
            else
            {
                sb.AppendFormat("{0}:{1}", ++index, Application.Current.FindResourceSafe("Error_Install_VSPort_Failed").As<string>());
                sb.AppendLine();
            }
        }

        /// <summary>
        /// A saved mode in the "mode" cache is applied directly from its first line. Otherwise the
        /// user must pick one in a dialog.
        /// </summary>
        private void CheckSelectedModeFirstTime(StringBuilder sb, ref int index)
        {
            string[] AllArgs = cacheFilesHelper.ReadAllFileLine("mode");
            if (AllArgs.Length > 0)
            {
                modeManager.ChangeAppMode(AllArgs[0], false);
            }
            else
            {
                // The dialog is opened on the UI thread with firstRun set to true. A null result
                // counts as false through GetValueOrDefault, so closing it without choosing adds
                // the error message.
                if (Application.Current.Invoke(() =>
                {
                    Application.Current.OpenNewWindowDialog<SwitchModeWindow, EmptyViewModel>(out bool? dialogResult, owner, new Autofac.Core.Parameter[] { new NamedParameter("firstRun", true) }, null);
                    return dialogResult;
                }).GetValueOrDefault() == false)
                {
                    sb.AppendFormat("{0}:{1}", ++index, Application.Current.FindResourceSafe("Error_SwitchMode").As<string>());
                    sb.AppendLine();
                }
            }
        }

        /// <summary>
        /// Starts the service only when its status is NotFound or Stopped; other statuses are left
        /// alone and add no message.
        /// </summary>
        private void CheckServiceStatus(StringBuilder sb, ref int index)
        {
            RunningText = Application.Current.FindResourceSafe("Starting_Checking_Service").As<string>();

            if (serviceManager.Status == ServiceStatus.NotFound || serviceManager.Status == ServiceStatus.Stopped)
            {
                RunningText = Application.Current.FindResourceSafe("Starting_Installing_Service").As<string>();
                serviceManager.Start();
            }
        }

        /// <summary>
        /// The 30-second CancellationTokenSource serves only as a timer that the loop checks. The
        /// wait polls once a second, so the worst case is about 30 to 31 seconds.
        /// </summary>
        private void WaitConnectService()
        {
            RunningText = Application.Current.FindResourceSafe("Starting_Connecting_Service").As<string>();
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(30));

            // SkipCurrentPingLoop is called once, and only when events are not yet registered,
            // before polling starts.
            if (!rpcClientManager.EventRegisted)
            {
                rpcClientManager.SkipCurrentPingLoop();
            }

            while (!rpcClientManager.EventRegisted)
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    throw new Exception("can not connected to lanrabex service.");
                }

                Thread.Sleep(1000);
            }
        }
    }
}
