using Autofac.Features.AttributeFilters;
using Common.Abstractions;
using Common.Models;
using Prism.Events;
using ServiceCore.Abstractions;
using ServiceCore.Authorization;
using ServiceCore.DataStoreage;
using ServiceCore.VsPortIO.Handlers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO
{
    /// <summary>
    /// The cloud ports of the signed-in user, kept in {uid}.db, each bridged to its device over
    /// MQTT.
    /// </summary>
    public class VsPortCloudManager : BaseVsPortManager
    {
        private readonly IDeviceManager deviceManager;
        private readonly IMqttManager mqttManager;
        private readonly IUserManager userManager;
        private readonly Lazy<LoginHelper2> loginHelper;

        internal VsPortCloudManager(ISimpleLogger logger, [KeyFilter("cloud")] IDBStoreage store, GlobalSettingManager globalSettingManager, HandlerContextPool hcPool, IoChannelStatusManager ioChannelStatusManager, BytesCounterManager bytesCounterManager, IEventAggregator eventAggregator, IDispatcher dispatcher, IDeviceManager deviceManager, IMqttManager mqttManager, IUserManager userManager, Lazy<LoginHelper2> loginHelper)
            : base(logger, store, globalSettingManager, hcPool, ioChannelStatusManager, bytesCounterManager, eventAggregator, dispatcher)
        {
            this.deviceManager = deviceManager ?? throw new ArgumentNullException(nameof(deviceManager));
            this.mqttManager = mqttManager ?? throw new ArgumentNullException(nameof(mqttManager));
            this.userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            this.loginHelper = loginHelper;
        }

        /// <summary>
        /// At the service's start in cloud mode the remembered user logs in first (a refused
        /// login ends the start); then that user's ports start.
        /// </summary>
        public override async Task Start()
        {
            await loginHelper.Value.AutoLoginUser();
            await Recover();
        }

        /// <summary>
        /// Opens the signed-in user's store, lists its ports and starts every one not running.
        /// </summary>
        public override async Task Recover()
        {
            if (userManager.CurrentUser == null)
            {
                return;
            }
            store.LoadCurrentDbFile();
            await base.Start();
            await base.Recover();
        }

        /// <summary>
        /// After a logout: stops and forgets the ports and lets go of the user's store.
        /// </summary>
        public void Clear()
        {
            RemoveAllVirtualPort();
            store.CloseCurrentDbFile();
        }

        private protected override IHandler CreateNetHandler(VsPortModel model, ChannelParams globalParams)
        {
            return new MqttClientHandler(model.Params, logger, hcPool, ioChannelStatusManager, deviceManager, mqttManager, eventAggregator, model.Index);
        }

        /// <summary>
        /// Stops every port but keeps them listed, so that Recover starts them again.
        /// </summary>
        public void PauseStop()
        {
            foreach (var port in ports.Values.Where(p => p.Running))
            {
                port.Running = false;
                port.Channel.Stop().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Links a session port to its device: the counter and the MQTT end join the channel after
        /// the virtual port and start. remote, when given, replaces the device end the port was
        /// opened with.
        /// </summary>
        internal async Task LinkSessionPort(string name, ChannelParamsModel remote)
        {
            var port = GetPort(name);
            await UnlinkSessionPort(name);
            port.Model.Params = remote ?? port.Model.Params;
            AddHandlers(port.Channel, port.Model, globalSettingManager.GetGlobalChannelParams());
            await port.Channel.StartExcludePort();
        }

        /// <summary>
        /// Stops and drops the session port's handlers after its virtual port, which stays.
        /// </summary>
        internal async Task UnlinkSessionPort(string name)
        {
            var channel = GetPort(name).Channel;
            await channel.StopExcludePort();
            channel.ClearHandler();
        }

        /// <summary>
        /// Asks the cloud which devices of the ports are online and reports each port's device
        /// status.
        /// </summary>
        public async Task LoadAllDeviceStatus()
        {
            var sns = ports.Values.Select(p => p.Model.Params.DeviceId).Distinct().ToList();
            var online = await deviceManager.GetDeviceNosForOnline(sns);
            foreach (var port in ports.Values)
            {
                ioChannelStatusManager.SetDeviceStatus(port.Model.PortName, online.Contains(port.Model.Params.DeviceId) ? DeviceStatus.Online : DeviceStatus.Offline);
            }
        }
    }
}
