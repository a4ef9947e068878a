/*
 * Periodically checks for a newer application version and announces the outcome through a
 * ServiceEvent. A timer calls CheckUpdate every two hours; CheckUpdate reads the "update" JSON
 * config, asks UpdateServiceAPI for the latest version, compares it with the running one and
 * records the download path in a field. CheckTimer turns the result into an event carrying the
 * version and an advice value, and logs any failure so it does not escape the timer thread.
 */
using Autofac;
using Common.AutoUpdate;
using Common.AutoUpdate.Configurations;
using Common.Rpc.Grpc.Event;
using System;
using System.Threading;
using System.Threading.Tasks;
using Prism.Events;
using Common.Events;
using Common.Abstractions;
using Common.Configurations;

namespace ServiceCore.Utils
{
    public class UpdateManager : IDisposable
    {
        private const string LOG_GROUP = "UpdateManager";

        private readonly UpdateServiceAPI updateServiceAPI;
        
        private readonly ISimpleLogger logger;
        private readonly ConfigHelper configHelper;
        private readonly ServiceEvent serviceEvent;

        private Timer timer;
        
        public UpdateManager(UpdateServiceAPI updateServiceAPI, ISimpleLogger logger, IEventAggregator eventAggregator, ConfigHelper configHelper)
        {
            this.updateServiceAPI = updateServiceAPI;
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
            // The event is looked up once and reused on every timer tick.
            this.serviceEvent = eventAggregator.GetEvent<ServiceEvent>();

            // Registered before the timer starts, because CheckUpdate reads this config by the key
            // "update".
            this.configHelper.AddJsonFileConfig<UpdateConfig>("update","update.json", true);

            // The first check runs two hours after construction, not immediately; CheckUpdate can
            // also be called directly.
            this.timer = new Timer(this.CheckTimer, this, TimeSpan.FromHours(2), TimeSpan.FromHours(2));
        }

        private void CheckTimer(object state)
        {
            // GetResult blocks the timer's pool thread until the async check finishes and rethrows
            // the original exception, so the catch below logs it directly.
            try
            {
                (var result, var version) = CheckUpdate().GetAwaiter().GetResult();
                switch (result)
                {
                    case UpdateResult.No:
                        Console.WriteLine("No");
                        break;
                    case UpdateResult.NoWithNew:
                        Console.WriteLine("NoWithNew");
                        // A newer version that is not advised for download is published with
                        // Advice 1; the Yes case below uses Advice 0.
                        this.serviceEvent.Publish(new ServiceEventArgs(4, new UpdateCheckedOriginalData() { Version = version, Advice = 1 }));
                        break;
                    case UpdateResult.Yes:
                        Console.WriteLine("Yes");
                        this.serviceEvent.Publish(new ServiceEventArgs(4, new UpdateCheckedOriginalData() { Version = version, Advice = 0 }));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                this.logger.Error("Check updates error!", e, LOG_GROUP);
            }
        }

        private string ftpPath;

        public Task<bool> StartUpdate()
        {
            return Task.Run(() =>
            {
                return true;
            });
        }

        #region IDispose

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Stops further checks; a callback that is already running still finishes.
                    timer?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        #endregion

        public async Task<(UpdateResult,string)> CheckUpdate()
        {
            var c = await this.configHelper.GetJsonFileConfigAsync<UpdateConfig>("update");
            // A missing config counts as enabled: when c is null, Enable defaults to true and
            // apiPath below is null.
            if (!(c?.Enable ?? true))
            {
                ftpPath = null;
                return (UpdateResult.No, null);
            }

            var apiPath = c?.ApiPath;
            var curVersion = GlobalHelper.GetCurrentVersion();
            var result = await this.updateServiceAPI.CheckUpdate(apiPath, $"v{curVersion}");
            var isNewer = UpdateServiceAPI.CheckVersionNewer(result.VersionNum, curVersion);
            if (!isNewer)
            {
                ftpPath = null;
                return (UpdateResult.No, null);
            }

            // ftpPath is set only when a newer version exists; both No paths clear it.
            ftpPath = result.Path;
            // Newer versions split into Yes or NoWithNew by the server's advice, e.g.
            // CheckIfDownload returning false gives NoWithNew, which CheckTimer publishes with
            // Advice 1.
            var isDownload = UpdateServiceAPI.CheckIfDownload(result.Advice, result.VersionNum, curVersion);
            if (isDownload)
            {
                return (UpdateResult.Yes, result.Version);
            }
            else
            {
                return (UpdateResult.NoWithNew, result.Version);
            }
        }
    }
}
