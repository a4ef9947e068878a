using Common.Abstractions;
using Common.Configurations;
using MaterialDesignThemes.Wpf;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using UICore.ViewModels;
using UICore.Views;
using UICore.Wpf;

namespace UICore
{
    /// <summary>
    /// The client's start: one instance, the container, the language, the start-up checks in
    /// StartingWindow, then the main window of the mode; the container is disposed on exit.
    /// </summary>
    public partial class App : Application
    {
        private const string RUNNING_MUTEX = "Local\\LANRABEX_UI_RUNNING";
        private Mutex runningMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            runningMutex = new Mutex(true, RUNNING_MUTEX, out bool createdNew);
            if (!createdNew)
            {
                runningMutex.Dispose();
                runningMutex = null;
                Shutdown(Common.GlobalConstant.EXITCODE_APP_ALREADY_RUNNING);
                return;
            }

            // The start-up dialog is the only window for a while; closing it must not end the
            // program.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;

            // On the UI thread: the event aggregator, made while the container is built, keeps
            // this thread's context for its UIThread subscriptions.
            GlobalHelper.Default.BuildContainer();

            // Read on the pool, so that no UI synchronization context is waited on here; later
            // reads of "config" on this thread then complete at once.
            var configHelper = GlobalHelper.Default.AutofacContainerHost.Resolve<ConfigHelper>();
            var config = Task.Run(() => configHelper.GetJsonFileConfigAsync<InternalConfig>("config")).GetAwaiter().GetResult();
            this.SetLanguage(config?.Lang ?? GlobalConstant.DEFAULT_LANG);

            // The progress helpers look for open dialogs among the loaded hosts.
            EventManager.RegisterClassHandler(typeof(DialogHost), FrameworkElement.LoadedEvent,
                new RoutedEventHandler((s, _) => WpfUIHelper.DialogHosts.Add((DialogHost)s)));
            EventManager.RegisterClassHandler(typeof(DialogHost), FrameworkElement.UnloadedEvent,
                new RoutedEventHandler((s, _) => WpfUIHelper.DialogHosts.Remove((DialogHost)s)));

            var starting = this.CreateWindowAndVM<StartingWindow, StartingViewModel>();
            if (starting.win.ShowDialog() != true)
            {
                // 10005 after an update prompt.
                Shutdown(Environment.ExitCode);
                return;
            }
            // The closed start-up window was the main window; the next one takes its place.
            MainWindow = null;

            if (GlobalHelper.Default.CheckSwitch("CLOUD_APP_MODE"))
            {
                if (GlobalHelper.Default.AutofacContainerHost.Resolve<IUserManager>().CurrentUser != null)
                {
                    this.OpenNewMainWindow<CloudMainWindow, CloudMainWindowViewModel>();
                }
                else
                {
                    this.OpenNewMainWindow<LoginWindow, LoginViewModel>();
                }
            }
            else
            {
                this.OpenNewMainWindow<MainWindow, MainWindowViewModel>();
            }
            ShutdownMode = ShutdownMode.OnLastWindowClose;
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // On the pool, like the config read: nothing being disposed waits on this thread.
            Task.Run(() => GlobalHelper.Default.AutofacContainerHost.StopAsync()).GetAwaiter().GetResult();
            if (runningMutex != null)
            {
                runningMutex.ReleaseMutex();
                runningMutex.Dispose();
            }
            base.OnExit(e);
        }
    }
}
