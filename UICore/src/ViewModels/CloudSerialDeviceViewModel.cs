/*
 * Holds the display state of one cloud serial port and turns it into text for bindings. The
 * constructor copies port data from a VsPortRpcModel, plus device id, remark and channel text from
 * the caller. UpdateStatus applies one changed field from an I/O channel event, and the property
 * setters raise change notifications for the Display properties derived from them. Display strings
 * come from application resources, so OnChangeLang raises the language-dependent ones again when
 * the language changes.
 */
namespace UICore.ViewModels
{
    using Common.Models;
    using Common.Rpc.Grpc.Device;
    using Common.Utils;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using UICore.Events;
    using UICore.Wpf;
    using UICore.Wpf.Mvvm;
    

    public class CloudSerialDeviceViewModel : BaseViewModel
    {
        private string remark;

        private string portName;

        private Common.Models.SerialStatus serialStatus;

        private string serialParams;

        /// <summary>
        /// Stored as long; the getter passes the value through NegativeInt64ToNullable, and the
        /// setter casts back, so assigning null throws InvalidOperationException.
        /// </summary>
        private long serialReceived;

        private long netReceived;

        private DeviceStatus deviceStatus;
        private string devid;
        private string dengross;
        /// <summary>
        /// Only the first entry is used; its RemoteType selects the branch in DeviceStatusDisplay
        /// and DeviceStatusDisplay2.
        /// </summary>
        private IEnumerable<HandlerParamsModel> socketParams;
        private string linkedSoftware;
        private int serialPortIndex;
        private bool isChannaled;

        /// <summary>
        /// remark, deviceSN and Dengross come from the caller; every other port value is copied
        /// from vsPort, with the status cast from the RPC number to the model enum.
        /// </summary>
        public CloudSerialDeviceViewModel(VsPortRpcModel vsPort, DeviceStatus deviceStatus,string deviceSN, string remark,string Dengross, int serialPortIndex)
        {
            this.remark = remark;
            this.portName = vsPort.PortName;
            this.serialStatus = (Common.Models.SerialStatus)vsPort.SerialStatus;
            this.serialParams = vsPort.SerialParams;
            this.linkedSoftware = vsPort.LinkedSoftware;
            this.serialReceived = vsPort.SerialReceived;
            this.netReceived = vsPort.NetReceived;
            this.devid = deviceSN;
            this.dengross = Dengross;
            this.socketParams = vsPort.HandlerParams;
            this.serialPortIndex = serialPortIndex;
            this.deviceStatus = deviceStatus;
            this.isChannaled = false;
        }

        public bool IsChannaled
        {
            get => this.isChannaled;
            set => SetProperty(ref this.isChannaled, value);
        }
        public string Remark
        {
            get => this.remark;
            set => SetProperty(ref this.remark, value);
        }
        public int SerialPortIndex
        {
            get => this.serialPortIndex;
            set => SetProperty(ref this.serialPortIndex, value);
        }

        public string PortName
        {
            get => this.portName;
            set => SetProperty(ref this.portName, value);
        }

        public Common.Models.SerialStatus SerialStatus
        {
            get => this.serialStatus;
            set
            {
                // SerialStatusDisplay is computed from serialStatus, so its binding is told to
                // refresh as well.
                SetProperty(ref this.serialStatus, value);
                RaisePropertyChanged(nameof(SerialStatusDisplay));
            }
        }
        /// <summary>
        /// Stop and Running map to localized resource strings; any other value gives the literal
        /// "Unknown".
        /// </summary>
        public string SerialStatusDisplay
        {
            get
            {
                switch (this.serialStatus)
                {
                    case Common.Models.SerialStatus.Stop:
                        {
                            return Application.Current.FindResourceSafe<string>("Dict_Stop");
                        }
                    case Common.Models.SerialStatus.Running:
                        {   
                            return Application.Current.FindResourceSafe<string>("Dict_Running");
                        }
                    default:
                        {
                            return "Unknown";
                        }
                }
            }
        }


        public string SerialParams
        {
            get => this.serialParams;
            set => SetProperty(ref this.serialParams, value);
        }
        public string LinkedSoftware
        {
            get => this.linkedSoftware;
            set
            {
                SetProperty(ref this.linkedSoftware, value);
                RaisePropertyChanged(nameof(LinkedSoftwareDisplay));
            }
        }
        /// <summary>
        /// Shows only the file name of the linked program; for example, "C:\Tools\term.exe" gives
        /// "term.exe", and null or empty gives an empty string.
        /// </summary>
        public string LinkedSoftwareDisplay
        {
            get
            {
                if (string.IsNullOrEmpty(linkedSoftware))
                {
                    return string.Empty;
                }
                return Path.GetFileName(this.linkedSoftware);
            }
        }

        public long? SerialReceived
        {
            get => this.serialReceived.NegativeInt64ToNullable();
            set => SetProperty(ref this.serialReceived, (long)value);
        }

        public long? NetReceived
        {
            get => this.netReceived.NegativeInt64ToNullable();
            set => SetProperty(ref this.netReceived, (long)value);
        }

        public string DeviceId
        {
            get => this.devid;
        }

        public DeviceStatus DeviceStatus
        {
            get => this.deviceStatus;
            // Both display properties depend on deviceStatus, so both are raised after the field
            // changes.
            set
            {
                SetProperty(ref this.deviceStatus, value);
                RaisePropertyChanged(nameof(DeviceStatusDisplay));
                RaisePropertyChanged(nameof(DeviceStatusDisplay2));
            }
        }
        /// <summary>
        /// With no handler params, the text follows deviceStatus alone. Otherwise the first
        /// handler's RemoteType decides: Group gives an empty string, the three device types give
        /// the online or offline text, and any other type gives "Unknown".
        /// </summary>
        public string DeviceStatusDisplay
        {
            get
            {
                if (this.socketParams.Any())
                {
                    switch (this.socketParams.First().RemoteType)
                    {
                        case RemoteType.Group:
                            return "";
                        case RemoteType.SerialDevice:
                        case RemoteType.UnSerialDevice:
                        case RemoteType.TcpSerialDevice:
                            {
                                switch (this.deviceStatus)
                                {
                                    case DeviceStatus.Offline:
                                        {
                                            return Application.Current.FindResourceSafe<string>("Status_Panel_NetworkType_Offline");
                                        }
                                    case DeviceStatus.Online:
                                        {
                                            return Application.Current.FindResourceSafe<string>("Status_Panel_NetworkType_Online");
                                        }
                                    default:
                                        {
                                            return "Unknown";
                                        }
                                }
                            }
                        default:
                            return "Unknown";
                    }
                }
                else
                {
                    switch (this.deviceStatus)
                    {
                        case DeviceStatus.Offline:
                            {
                                return Application.Current.FindResourceSafe<string>("Status_Panel_NetworkType_Offline");
                            }
                        case DeviceStatus.Online:
                            {
                                return Application.Current.FindResourceSafe<string>("Status_Panel_NetworkType_Online");
                            }
                        default:
                            {
                                return "Unknown";
                            }
                    }
                }
            }
        }
        /// <summary>
        /// Same branching as DeviceStatusDisplay but returns the status itself, or null for Group,
        /// unknown types or an empty list.
        /// </summary>
        public DeviceStatus? DeviceStatusDisplay2
        {
            get
            {
                if (this.socketParams.Any())
                {
                    switch (this.socketParams.First().RemoteType)
                    {
                        case RemoteType.Group:
                            return null;
                        case RemoteType.SerialDevice:
                        case RemoteType.UnSerialDevice:
                        case RemoteType.TcpSerialDevice:
                            return deviceStatus;
                        default:
                            return null;
                    }
                }
                else
                {
                    return null;
                }
            }
        }


        public string Dengross
        {
            get => this.dengross;
            set => SetProperty(ref this.dengross, value);
        }
        /// <summary>
        /// Returns 1 only when dengross equals the current language's "transmitted" resource text,
        /// so a value stored under another language compares as 0. The Dengross setter raises no
        /// notification for this property.
        /// </summary>
        public int DengrossStatus
        {
            get
            {
                if (this.dengross == Application.Current.FindResourceSafe<string>("Cloud_Device_Serial_Transparent_Channel_Transmitted"))
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Applies one flag value; any value without a case is ignored. The caller loops over all
        /// flags set in an event.
        /// </summary>
        public void UpdateStatus(Common.Models.IoChannelChangedOriginalDataType t, Common.Rpc.Grpc.Event.IoChannelChangedOriginalData od)
        {
            switch (t)
            {
                case Common.Models.IoChannelChangedOriginalDataType.SerialStatus:
                    {
                        this.SerialStatus = (Common.Models.SerialStatus)od.NewData.SerialStatus;
                        break;
                    }
                case Common.Models.IoChannelChangedOriginalDataType.SerialParams:
                    {
                        this.SerialParams = od.NewData.SerialParams;
                        // A stopped port shows ",,," in place of the parameters just received. The
                        // check compares localized text, so it holds only while
                        // SerialStatusDisplay and the lookup use the same resource.
                        if (this.SerialStatusDisplay == Application.Current.FindResourceSafe<string>("Dict_Stop"))
                        {
                            this.SerialParams = ",,,";
                        }
                        break;
                    }
                case Common.Models.IoChannelChangedOriginalDataType.LinkedSoftware:
                    {
                        this.LinkedSoftware = od.NewData.LinkedSoftware;
                        break;
                    }
                case Common.Models.IoChannelChangedOriginalDataType.SerialReceived:
                    {
                        this.SerialReceived = od.NewData.SerialReceived;
                        break;
                    }
                case Common.Models.IoChannelChangedOriginalDataType.NetReceived:
                    {
                        this.NetReceived = od.NewData.NetReceived;
                        break;
                    }
                case Common.Models.IoChannelChangedOriginalDataType.DeviceStatus:
                    {
                        this.DeviceStatus = (Common.Models.DeviceStatus)od.NewData.DeviceStatus;
                        break;
                    }
            }
        }


        /// <summary>
        /// Lets callers raise a change notification for any property name, such as a computed
        /// Display property.
        /// </summary>
        public void Update(string propertyName)
        {
            RaisePropertyChanged(propertyName);
        }
        /// <summary>
        /// Writes the field directly, so no change notification is raised, unlike the Dengross
        /// setter.
        /// </summary>
        public void UpdateDengross(string Dengross)
        {
            this.dengross = Dengross;
        }

        public void ClearCounter()
        {
            // Goes through the setters so bound counter views refresh to zero.
            this.NetReceived = 0;
            this.SerialReceived = 0;
        }

        /// <summary>
        /// Only the two properties built from localized resources are raised again;
        /// LinkedSoftwareDisplay and DeviceStatusDisplay2 do not depend on the language.
        /// </summary>
        protected override void OnChangeLang(SettingChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(SerialStatusDisplay));
            RaisePropertyChanged(nameof(DeviceStatusDisplay));
        }
    }
}
