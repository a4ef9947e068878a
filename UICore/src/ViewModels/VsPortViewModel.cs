/*
 * Wraps one VsPortRpcModel for display. The constructor copies its fields into bindable backing
 * fields. UpdateStatus then applies single-field change events through the property setters, so
 * the dependent display strings are raised too. Protocol, endpoints and ports are read live from
 * the first handler entry. SimBaudRate, SyncBaudRate and KeepAlive fall back to the shared global
 * channel parameters when the port has no setting of its own. Status texts come from application
 * resources and are raised again when the language changes.
 */
using Autofac;
using Common;
using Common.Models;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using UICore.Wpf;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    public class VsPortViewModel : BaseViewModel
    {
        private readonly VsPortRpcModel vsPort;
        private readonly SetGlobalChannelParamsRpcModel globalParams;
        /// <summary>
        /// Lazy, so GetPortName runs on the first PortNum read rather than at construction; it is
        /// replaced whenever PortName is set.
        /// </summary>
        private System.Lazy<int> portNumLazy;
        private bool isSelected;

        private string name;
        private string portName;
        private string remark;

        private SerialStatus serialStatus;
        private string serialParams;
        private string linkedSoftware;
        private long serialReceived;

        private long netReceived;
        private IoChannelStatus netStatus;
        private int connectedClientCount;

        private VsPortParams vsPortParams;
        private IEnumerable<HandlerParamsModel> socketParams;

        public VsPortViewModel(VsPortRpcModel vsPort, SetGlobalChannelParamsRpcModel globalParams)
        {
            isSelected = false;

            name = vsPort.Name;
            portName = vsPort.PortName;
            portNumLazy = new Lazy<int>(() => portName.GetPortName());
            remark = vsPort.Remark;

            // The raw numbers are cast straight to the enums. A value with no matching member is
            // still stored and later shows as the "Unknown" text.
            serialStatus = (SerialStatus)vsPort.SerialStatus;
            serialParams = vsPort.SerialParams;
            linkedSoftware = vsPort.LinkedSoftware;
            serialReceived = vsPort.SerialReceived;

            netReceived = vsPort.NetReceived;
            netStatus = (IoChannelStatus)vsPort.NetStatus;
            connectedClientCount = vsPort.ConnectedClientCount;

            vsPortParams = vsPort.VsPortParams;
            socketParams = vsPort.HandlerParams;

            this.vsPort = vsPort;
            this.globalParams = globalParams ?? throw new ArgumentNullException(nameof(globalParams));
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }

        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        public string PortName
        {
            get { return portName; }
            set
            {
                SetProperty(ref portName, value);
                // The new Lazy reads the field when first evaluated, so PortNum follows the new
                // name and is computed again only on demand.
                portNumLazy = new Lazy<int>(() => portName.GetPortName());
            }
        }

        public int PortNum => portNumLazy.Value;

        public SerialStatus SerialStatus
        {
            get { return serialStatus; }
            set
            {
                SetProperty(ref serialStatus, value);
                // SerialStatusDisplay is computed from serialStatus, so it has to be raised by
                // hand here.
                RaisePropertyChanged(nameof(SerialStatusDisplay));
            }
        }

        public string SerialStatusDisplay
        {
            get
            {
                // Only Stoped and Running have resource texts; any other value gives the literal
                // "Unknown", which is not localised.
                return serialStatus switch
                {
                    SerialStatus.Stoped => Application.Current.FindResourceSafe<string>("Dict_Stop"),
                    SerialStatus.Running => Application.Current.FindResourceSafe<string>("Dict_Running"),
                    _ => "Unknown",
                };
            }
        }

        public string SerialParams
        {
            get { return serialParams; }
            set { SetProperty(ref serialParams, value); }
        }

        public string LinkedSoftware
        {
            get { return linkedSoftware; }
            set
            {
                SetProperty(ref linkedSoftware, value);
                RaisePropertyChanged(nameof(LinkedSoftwareDisplay));
            }
        }

        public string LinkedSoftwareDisplay
        {
            get
            {
                // Shows only the file name, e.g. "C:\Tools\term.exe" becomes "term.exe"; null or
                // empty gives an empty string.
                return string.IsNullOrEmpty(linkedSoftware) ? string.Empty : Path.GetFileName(linkedSoftware);
            }
        }

        public long? SerialReceived
        {
            // The value is stored as a long and read back through NegativeInt64ToNullable. The
            // setter reads value.Value, so assigning null throws.
            get => serialReceived.NegativeInt64ToNullable();
            set => SetProperty(ref serialReceived, value.Value);
        }

        public long? NetReceived
        {
            get => netReceived.NegativeInt64ToNullable();
            set => SetProperty(ref netReceived, value.Value);
        }

        public IoChannelStatus NetStatus
        {
            get { return netStatus; }
            set
            {
                SetProperty(ref netStatus, value);
                RaisePropertyChanged(nameof(NetStatusDisplay));
            }
        }

        public int? ConnectedClientCount
        {
            get => connectedClientCount.NegativeInt32ToNullable();
            set
            {
                SetProperty(ref connectedClientCount, value.Value);
                // The client count is part of the listening text, so NetStatusDisplay is raised
                // here as well as when NetStatus changes.
                RaisePropertyChanged(nameof(NetStatusDisplay));
            }
        }

        public string NetStatusDisplay
        {
            get
            {
                // Listening is delegated to GetListeningStatus so the text can include the client
                // count; unmatched values give the literal "UnKnown".
                return netStatus switch
                {
                    IoChannelStatus.Disconnected => Application.Current.FindResourceSafe<string>("Dict_Stop"),
                    IoChannelStatus.Listening => GetListeningStatus(),
                    IoChannelStatus.Connected => Application.Current.FindResourceSafe<string>("Dict_Connected"),
                    IoChannelStatus.Connecting => Application.Current.FindResourceSafe<string>("Dict_Connecting"),
                    _ => "UnKnown",
                };
            }
        }

        /// <summary>
        /// First() throws when socketParams is empty, so this and the following endpoint members
        /// need at least one handler entry.
        /// </summary>
        public TerminalType NetProtocol => socketParams.First().Type;
        public string NetProtocolDisplay
        {
            get
            {
                return socketParams.First().Type switch
                {
                    TerminalType.TcpServer => "TCP SERVER",
                    TerminalType.TcpClient => "TCP CLIENT",
                    TerminalType.UdpServer => "UDP",
                    _ => "Unknown",
                };
            }
        }
        public string RemoteEP => socketParams.First().RemoteHost;
        /// <summary>
        /// Both port values pass through PositiveInt32ToNullable before display.
        /// </summary>
        public int? RemotePort => socketParams.First().RemotePort.PositiveInt32ToNullable();
        public int? LocalPort => socketParams.First().LocalPort.PositiveInt32ToNullable();
        /// <summary>
        /// Only the first TCP server handler is checked; with no such handler the global KeepAlive
        /// setting is used. Enable turns it on and Disable off.
        /// </summary>
        public bool KeepAlive
        {
            get
            {
                var handlerParams = socketParams.FirstOrDefault(i => i.Type == TerminalType.TcpServer);
                var keepAlive = handlerParams?.KeepAlive ?? KeepAliveType.UseGlobal;

                return keepAlive switch
                {
                    KeepAliveType.Enable => true,
                    KeepAliveType.Disable => false,
                    KeepAliveType.UseGlobal => globalParams.KeepAlive,
                    _ => globalParams.KeepAlive,
                };
            }
        }

        /// <summary>
        /// A null vsPortParams means the port has no own settings, so the global value is used for
        /// both flags.
        /// </summary>
        public bool SimBaudRate => vsPortParams?.SimBaudRate ?? globalParams.SimBaudRate;
        public bool SyncBaudRate => vsPortParams?.SyncBaudRate ?? globalParams.SyncBaudRate;
        public string Remark => remark;

        public void UpdateStatus(IoChannelChangedOriginalDataType t, IoChannelChangedOriginalData od)
        {
            switch (t)
            {
                case IoChannelChangedOriginalDataType.SerialStatus:
                    SerialStatus = (SerialStatus)od.NewData.SerialStatus;
                    break;
                case IoChannelChangedOriginalDataType.SerialParams:
                    SerialParams = od.NewData.SerialParams;
                    // The stop check compares localized text, so it matches when the status is
                    // Stoped. The setter then runs a second time and replaces the params with
                    // ",,,".
                    if (SerialStatusDisplay == Application.Current.FindResourceSafe<string>("Dict_Stop"))
                    {
                        SerialParams = ",,,";
                    }
                    break;
                case IoChannelChangedOriginalDataType.LinkedSoftware:
                    LinkedSoftware = od.NewData.LinkedSoftware;
                    break;
                case IoChannelChangedOriginalDataType.NetStatus:
                    NetStatus = (IoChannelStatus)od.NewData.NetStatus;
                    break;
                case IoChannelChangedOriginalDataType.NetReceived:
                    NetReceived = od.NewData.NetReceived;
                    break;
                case IoChannelChangedOriginalDataType.ConnectedClientCount:
                    ConnectedClientCount = od.NewData.ConnectedClientCount;
                    break;
                case IoChannelChangedOriginalDataType.SerialReceived:
                    SerialReceived = od.NewData.SerialReceived;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// UDP shows only the listening text. TCP appends the raw connectedClientCount field, e.g.
        /// 3 clients gives "Listening text:3".
        /// </summary>
        private string GetListeningStatus()
        {
            if (socketParams.First().Type == TerminalType.UdpServer)
            {
                return $"{Application.Current.FindResourceSafe<string>("Dict_Listening")}";
            }
            else
            {
                return $"{Application.Current.FindResourceSafe<string>("Dict_Listening")}:{connectedClientCount}";
            }
        }

        /// <summary>
        /// Read from the original RPC model on each call, not from a copied field.
        /// </summary>
        public string Mac()
        {
            return vsPort.Mac;
        }

        public string AutoSpFlag()
        {
            return vsPort.AutoCreatSPFlag;
        }

        /// <summary>
        /// Only the two status displays use resource texts that depend on the language, so only
        /// they are raised again.
        /// </summary>
        protected override void OnChangeLang(Events.SettingChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(SerialStatusDisplay));
            RaisePropertyChanged(nameof(NetStatusDisplay));
        }
    }
}
