using Common;
using Common.Utils;
using System;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace ServiceCore
{
    /// <summary>
    /// The service's start. The verbs install, start, stop and uninstall control the Windows
    /// service Lanrabex2Service; without one the service runs, under the service manager or in a
    /// console.
    /// </summary>
    public static class Program
    {
        private const string SERVICE_NAME = "Lanrabex2Service";
        private const string RUNNING_SWITCH = "LANRABEX_SERVICE_RUNNING";

        [STAThread]
        public static int Main(string[] args)
        {
            // Only the first argument is checked, and the verbs must match exactly, lower case.
            if (args.Length > 0 && new[] { "install", "start", "stop", "uninstall" }.Contains(args[0]))
            {
                return ControlService(args[0]);
            }
            // Non-interactive means the service manager started the process.
            if (!Environment.UserInteractive)
            {
                ServiceBase.Run(new WindowsService());
                return 0;
            }
            Console.CancelKeyPress += (s, e) =>
            {
                // Cancelling keeps the process alive so Stop can finish. Stop disposes the
                // dispatcher that Run pumps. Self is null before construction, and then nothing
                // happens.
                e.Cancel = true;
                _ = LanrabexTownCrier.Self?.Stop();
            };
            return Run(args);
        }

        /// <summary>
        /// One service at a time: builds it, starts it on a worker and pumps the dispatcher on
        /// this thread until Stop.
        /// </summary>
        private static int Run(string[] args)
        {
            // A second console run exits here at once. Every later exit path closes the switch in
            // the finally.
            if (!GlobalHelper.Default.SetFileSwitch(RUNNING_SWITCH))
            {
                return GlobalConstant.EXITCODE_APP_ALREADY_RUNNING;
            }
            try
            {
                var crier = new LanrabexTownCrier();
                if (!crier.Init())
                {
                    return GlobalConstant.EXITCODE_APP_INIT_ERROR;
                }
                int exitCode = 0;
                // Start blocks on a worker because this thread has to pump the dispatcher. The
                // worker is a background thread, so it cannot keep the process alive.
                new Thread(() =>
                {
                    if (!crier.Start(args).GetAwaiter().GetResult())
                    {
                        exitCode = GlobalConstant.EXITCODE_APP_START_ERROR;
                        // Stop disposes the dispatcher this thread pumps.
                        crier.Stop().GetAwaiter().GetResult();
                    }
                }) { IsBackground = true }.Start();
                GlobalHelper.Default.Dispatcher.Run();
                return exitCode;
            }
            finally
            {
                GlobalHelper.Default.CloseFileSwitch(RUNNING_SWITCH);
            }
        }

        private static int ControlService(string verb)
        {
            if (verb == "install" || verb == "uninstall")
            {
                // sc.exe needs the space after "binPath=" and "start=".
                var arguments = verb == "install"
                    ? $"create {SERVICE_NAME} binPath= \"{Environment.ProcessPath}\" start= auto"
                    : $"delete {SERVICE_NAME}";
                "sc.exe".Output(arguments, out int exitCode, out _);
                return exitCode;
            }
            using var service = new ServiceController(SERVICE_NAME);
            if (verb == "start")
            {
                service.Start();
                // WaitForStatus throws a TimeoutException if the state is not reached within 30
                // seconds.
                service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
            }
            else
            {
                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
            }
            return 0;
        }

        /// <summary>
        /// The service as the Windows service manager runs it: the same run on an STA thread.
        /// </summary>
        private class WindowsService : ServiceBase
        {
            public WindowsService()
            {
                ServiceName = SERVICE_NAME;
            }

            protected override void OnStart(string[] args)
            {
                var thread = new Thread(() =>
                {
                    // OnStart must return quickly, so Run gets its own thread. The Stop after Run
                    // reports the service stopped with Run's exit code.
                    ExitCode = Program.Run(args);
                    Stop();
                });
                // STA, matching the [STAThread] that Main runs under in a console.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }

            protected override void OnStop()
            {
                // Blocks the service manager's stop until shutdown finishes. Self is null if the
                // service was never constructed.
                LanrabexTownCrier.Self?.Stop().GetAwaiter().GetResult();
            }
        }
    }
}
