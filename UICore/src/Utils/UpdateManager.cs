/*
 * Turns update-check results coming from the service into UpdateCheckedEvent, and checks the
 * update API directly on request. The constructor subscribes to ServiceEvent and handles only
 * UpdateChecked events, on a background thread. It unpacks each payload and republishes its
 * version and advice. CheckUpdate reads the "update" JSON config, asks the API with the current
 * version, and sorts the answer into No, NoWithNew or Yes.
 */
using Common.Abstractions;
using Common.AutoUpdate;
using Common.AutoUpdate.Configurations;
using Common.Configurations;
using Common.Events;
using Common.Rpc.Grpc.Event;
using Prism.Events;
using System;
using System.Threading.Tasks;
using UICore.Events;

namespace UICore.Utils
{
    public class UpdateManager
    {
        private const string LOG_GROUP = "UpdateManager";
        private readonly ISimpleLogger logger;
        private readonly IEventAggregator eventAggregator;
        private readonly ConfigHelper configHelper;
        private readonly UpdateServiceAPI updateServiceAPI;


        public UpdateManager(ISimpleLogger logger, IEventAggregator eventAggregator, ConfigHelper configHelper,
            UpdateServiceAPI updateServiceAPI)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.eventAggregator = eventAggregator;
            this.configHelper = configHelper ?? throw new ArgumentNullException(nameof(configHelper));
            this.updateServiceAPI = updateServiceAPI ?? throw new ArgumentNullException(nameof(updateServiceAPI));

            if (eventAggregator is null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }

            // The true argument keeps a strong reference to the handler, so the subscription lasts
            // as long as the aggregator; the last argument filters by event type.
            eventAggregator.GetEvent<ServiceEvent>().Subscribe((e) =>
            {
                var updateChecked = eventAggregator.GetEvent<UpdateCheckedEvent>();
                // Any.Unpack throws if the payload holds another message type.
                var originData = e.OriginalData.Unpack<UpdateCheckedOriginalData>();
                updateChecked.Publish(new UpdateCheckedEventArgs(originData.Version, (UpdateAdvice)originData.Advice));
                logger.Verbose($"check update {originData.Version} {originData.Advice}");
            }, ThreadOption.BackgroundThread, true, (e) => e.EventType == ServiceEventType.UpdateChecked);
        }

        public async Task<(UpdateResult Result, String Version)> CheckUpdate()
        {
            UpdateConfig config = await configHelper.GetJsonFileConfigAsync<UpdateConfig>("update");
            // A missing config counts as enabled, so only Enable set to false stops the check. A
            // missing config then continues with a null apiPath.
            if (!(config?.Enable ?? true))
            {
                return (UpdateResult.No, null);
            }
            string apiPath = config?.ApiPath;
            string currentVersion = GlobalHelper.GetCurrentVersion();

            // The version is sent with a "v" prefix, so 1.2.3 goes out as "v1.2.3", while the
            // comparison below uses the bare version.
            var apiResult = await updateServiceAPI.CheckUpdate(apiPath, "v" + currentVersion);
            if (UpdateServiceAPI.CheckVersionNewer(apiResult.VersionNum, currentVersion))
            {
                bool download = UpdateServiceAPI.CheckIfDownload(apiResult.Advice, apiResult.VersionNum, currentVersion);
                // A newer version advised for download gives Yes, and a newer one not advised
                // gives NoWithNew with the version. Anything else gives No with a null version.
                if (download)
                {
                    return (UpdateResult.Yes, apiResult.Version);
                }
                return (UpdateResult.NoWithNew, apiResult.Version);
            }

            return (UpdateResult.No, null);
        }
    }
}
