using Common.Models;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using System.Linq;
using System.Windows;
using UICore.Wpf;

namespace UICore.ViewModels
{
    /// <summary>
    /// A cloud virtual port: the port fields of VsPortViewModel plus the status of the cloud
    /// device behind it.
    /// </summary>
    public class CloudVsPortViewModel : VsPortViewModel
    {
        private readonly string deviceId;
        private DeviceStatus deviceStatus;

        public CloudVsPortViewModel(VsPortRpcModel vsPort, SetGlobalChannelParamsRpcModel globalParams) : base(vsPort, globalParams)
        {
            deviceId = vsPort.HandlerParams.FirstOrDefault()?.DeviceId;
            deviceStatus = (DeviceStatus)vsPort.DeviceStatus;
        }

        /// <summary>
        /// For a port shown inside a device session, where the device status is already known and
        /// the global channel flags are not loaded (they read as off).
        /// </summary>
        public CloudVsPortViewModel(VsPortRpcModel vsPort, DeviceStatus deviceStatus) : this(vsPort, new SetGlobalChannelParamsRpcModel())
        {
            this.deviceStatus = deviceStatus;
        }

        /// <summary>
        /// The serial number of the cloud device the port is bound to.
        /// </summary>
        public string DeviceId => deviceId;

        public DeviceStatus DeviceStatus
        {
            get => deviceStatus;
            set
            {
                SetProperty(ref deviceStatus, value);
                RaisePropertyChanged(nameof(DeviceStatusDisplay3));
            }
        }

        /// <summary>
        /// The device status as text in the current language.
        /// </summary>
        public string DeviceStatusDisplay3 => deviceStatus switch
        {
            DeviceStatus.Offline => Application.Current.FindResourceSafe<string>("Status_Panel_NetworkType_Offline"),
            DeviceStatus.Online => Application.Current.FindResourceSafe<string>("Status_Panel_NetworkType_Online"),
            _ => "Unknown",
        };

        /// <summary>
        /// Applies one changed field of an IoChannelChangedOriginalData event; DeviceStatus is
        /// taken here, every port field by VsPortViewModel.
        /// </summary>
        public new void UpdateStatus(IoChannelChangedOriginalDataType t, IoChannelChangedOriginalData od)
        {
            if (t == IoChannelChangedOriginalDataType.DeviceStatus)
            {
                DeviceStatus = (DeviceStatus)od.NewData.DeviceStatus;
                return;
            }
            base.UpdateStatus(t, od);
        }

        public void Update(string propertyName) => RaisePropertyChanged(propertyName);

        public void ClearCounter()
        {
            NetReceived = 0;
            SerialReceived = 0;
        }

        protected override void OnChangeLang(Events.SettingChangedEventArgs e)
        {
            base.OnChangeLang(e);
            RaisePropertyChanged(nameof(DeviceStatusDisplay3));
        }
    }
}
