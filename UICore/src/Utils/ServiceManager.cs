/*
 * Every operation looks up Lanrabex2Service by name among ServiceController.GetServices() and
 * changes it by running LanrabexService.exe with a verb through OperateService. A background loop,
 * started by the constructor and stopped by Dispose, polls the service. It publishes a
 * ServiceStatusChangeEvent each time the polled status differs from the stored one, which Status
 * exposes. Start retries and finally rethrows, while Stop, Restart and Uninstall log a failure as
 * fatal and return.
 */
using Common.Abstractions;
using Common.Exceptions;
using Common.Utils;
using Prism.Events;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using UICore.Events;
using static System.Environment;
using static System.Environment.SpecialFolder;
using static System.IO.Path;

namespace UICore.Utils
{
    /// <summary>
    /// Installs, starts, stops and removes the Lanrabex2Service Windows service, polling its status in
    /// the background.
    /// </summary>
    public class ServiceManager : IDisposable
    {
        /// <summary>
        /// Milliseconds between status polls in GetStatusLoop.
        /// </summary>
        private const int STATUS_CHECK_INTERVAL = 5000;
        private static readonly string LANRABEX_SERVICE_EXE_PATH = Combine("vcomservice", "LanrabexService.exe");
        private readonly ISimpleLogger logger;
        private readonly ServiceStatusChangeEvent statusChangeEvent;
        /// <summary>
        /// Cancelled by Dispose to end the status loop.
        /// </summary>
        private CancellationTokenSource cts;
        private ServiceStatus status;

        public ServiceManager(ISimpleLogger logger, IEventAggregator eventAggregator)
        {
            if (eventAggregator is null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }

            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            statusChangeEvent = eventAggregator.GetEvent<ServiceStatusChangeEvent>();
            cts = new CancellationTokenSource();

            // The loop task is discarded, so an exception inside it is not seen here.
            _ = GetStatusLoop();
        }

        public ServiceStatus Status => status;

        public void Start()
        {
            // Counts failed attempts. After failures with times 0, 1 and 2 the method tries again,
            // and the fourth failure, logged as "times 4", is rethrown.
            int times = 0;
            while (true)
            {
                try
                {
                    // A missing service is installed and then looked up again; an installed
                    // service is started unless it already runs.
                    while (true)
                    {
                        ServiceController service = ServiceController.GetServices().SingleOrDefault(service => service.ServiceName.Equals("Lanrabex2Service"));
                        if (service is null)
                        {
                            OperateService(ServiceOperation.Install);
                        }
                        else
                        {
                            if (service.Status == ServiceControllerStatus.Running)
                            {
                                break;
                            }

                            OperateService(ServiceOperation.Start);
                            break;
                        }
                    }

                }
                catch (Exception ex)
                {
                    logger.Fatal($"Start lanrabex service failed. times {times + 1}", ex);
                    if (times < 3)
                    {
                        times++;
                        continue;
                    }
                    throw;
                }

                break;
            }
        }

        public void Stop()
        {
            try
            {
                ServiceController service = ServiceController.GetServices().SingleOrDefault(service => service.ServiceName.Equals("Lanrabex2Service"));
                if (service is not null)
                {
                    // Only a running service is stopped; a missing or already stopped one is left
                    // as is.
                    if (service.Status == ServiceControllerStatus.Running)
                    {
                        OperateService(ServiceOperation.Stop);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Fatal($"Stop lanrabex service failed.", ex);
            }

        }

        public void Restart()
        {
            try
            {
                // A missing service is installed and looked up again, a stopped one is only
                // started, and a running one is stopped and then started.
                while (true)
                {
                    ServiceController service = ServiceController.GetServices().SingleOrDefault(service => service.ServiceName.Equals("Lanrabex2Service"));
                    if (service is not null)
                    {
                        if (service.Status != ServiceControllerStatus.Running)
                        {
                            OperateService(ServiceOperation.Start);
                            break;
                        }

                        OperateService(ServiceOperation.Stop);
                        OperateService(ServiceOperation.Start);

                        break;
                    }
                    else
                    {
                        OperateService(ServiceOperation.Install);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Fatal($"Restart lanrabex service failed.", ex);
            }

        }

        public void Uninstall()
        {
            try
            {
                ServiceController service = ServiceController.GetServices().SingleOrDefault(service => service.ServiceName.Equals("Lanrabex2Service"));
                if (service is not null)
                {
                    // Any installed service is uninstalled whatever its state.
                    OperateService(ServiceOperation.Uninstall);
                }
            }
            catch (Exception ex)
            {
                logger.Fatal($"Uninstall lanrabex service failed.", ex);
            }

        }

        /// <summary>
        /// The stop request is checked only at the top of each pass and Task.Delay takes no token.
        /// After Dispose the loop can therefore run up to STATUS_CHECK_INTERVAL (5000 ms) longer.
        /// </summary>
        public Task GetStatusLoop()
        {
            return Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    ServiceController service = ServiceController.GetServices().SingleOrDefault(service => service.ServiceName.Equals("Lanrabex2Service"));
                    if (service is null)
                    {
                        SetStatus(ref status, ServiceStatus.NotInstalled);
                    }
                    else
                    {
                        // ServiceControllerStatus is cast to ServiceStatus by its numeric value.
                        SetStatus(ref status, (ServiceStatus)service.Status);
                    }

                    await Task.Delay(STATUS_CHECK_INTERVAL);
                }
            });
        }

        private void OperateService(ServiceOperation operation)
        {
            // Each operation maps to the command-line verb given to the service executable; any
            // other value throws ArgumentOutOfRangeException.
            string verb = operation switch
            {
                ServiceOperation.Install => "install",
                ServiceOperation.Start => "start",
                ServiceOperation.Stop => "stop",
                ServiceOperation.Uninstall => "uninstall",
                _ => throw new ArgumentOutOfRangeException(nameof(operation)),
            };

            // The verb is passed to vcomservice\LanrabexService.exe; its output is logged and a
            // nonzero exit code throws ProcessOutputException.
            string result = LANRABEX_SERVICE_EXE_PATH.Output(verb, out var exitCode, out string startResult);

            // Exit code and output are logged before the check, so a failing run is still
            // recorded.
            logger.Verbose($"OperateService {operation} return {exitCode}{NewLine}{result}");
            if (exitCode != 0)
            {
                throw new ProcessOutputException(exitCode, result, startResult);
            }
        }

        #region IDisposable Support

        private bool disposedValue = false;

        /// <summary>
        /// status is passed by ref to the field itself, so the Status read in Publish already
        /// returns newStatus. The event fires only when the value changed, for example from Running
        /// to Stopped, and not on repeated polls of the same state.
        /// </summary>
        private void SetStatus(ref ServiceStatus status, ServiceStatus newStatus)
        {
            bool isChanged = status == newStatus ? false : true;
            status = newStatus;
            if (isChanged)
            {
                statusChangeEvent.Publish(new ServiceStatusChangeEventArgs(StatusType.Service, (int)Status));
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes a second Dispose call do nothing.
            if (!disposedValue)
            {
                if (disposing)
                {
                    cts.Cancel();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The operations OperateService accepts; each has its verb in the switch there.
        /// </summary>
        private enum ServiceOperation
        {
            Install,
            Start,
            Stop,
            Uninstall
        }
        #endregion IDisposable Support
    }
}
