/*
 * Mirrors the state of one CloudVsPortViewModel for display in a window. The constructor first
 * takes a snapshot of the port's values and then subscribes to the port's PropertyChanged event.
 * After that, each reported change is copied into this view model's own notifying properties, and
 * the numeric counters are turned into strings on every copy. The subscription is removed only
 * when the view model is disposed, which ClosingCommand triggers. Until then, the port keeps
 * pushing updates into this object.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm.ViewModels;

namespace UICore.ViewModels
{
    public class CloudInfoViewModel : BaseMainWindowViewModel
    {

        public CloudInfoViewModel(CloudVsPortViewModel vsPort)
        {
            // The null check has to run before UpdateFromVsPort, because that method reads from
            // the port and subscribes to it.
            this.vsPort = vsPort ?? throw new ArgumentNullException(nameof(vsPort));
            UpdateFromVsPort();
        }

        /// <summary>
        /// Single source of every value shown here. PortName reads straight through to it on each
        /// get, and the change handler never refreshes PortName.
        /// </summary>
        private readonly CloudVsPortViewModel vsPort;

        /// <summary>
        /// 串口名
        /// </summary>
        public string PortName => vsPort.Name;

        private string serialStatus;
        /// <summary>
        /// 串口状态
        /// </summary>
        public string SerialStatus
        {
            get => serialStatus;
            set => SetProperty(ref serialStatus, value);
        }

        private string serialParams;
        /// <summary>
        /// 串口参数
        /// </summary>
        public string SerialParams
        {
            get => serialParams;
            set => SetProperty(ref serialParams, value);
        }

        private string serialReceived;
        /// <summary>
        /// 串口消息总计数
        /// </summary>
        public string SerialReceived
        {
            get => serialReceived;
            set => SetProperty(ref serialReceived, value);
        }

        private string linkedSoftwareDisplay;
        /// <summary>
        /// 绑定的软件
        /// </summary>
        public string LinkedSoftwareDisplay { get => linkedSoftwareDisplay; set => SetProperty(ref linkedSoftwareDisplay, value); }

        private string deviceId;

        public string DeviceId { get => deviceId; set => SetProperty(ref deviceId, value); }

        private string deviceStatus;
        public string DeviceStatuss { get => deviceStatus; set => SetProperty(ref deviceStatus, value); }

        private string netReceived;
        /// <summary>
        /// 网络消息总计数
        /// </summary>
        public string NetReceived
        {
            get => netReceived;
            set => SetProperty(ref netReceived, value);
        }

        public ICommand ClosingCommand
        {
            get
            {
                // A new command instance is built on every get, and each instance runs OnClosing.
                return new AnotherCommandImplementation(OnClosing);
            }
        }

        private void UpdateFromVsPort()
        {
            // Most snapshot values are written to backing fields directly, which bypasses
            // SetProperty during construction. DeviceId and DeviceStatuss are the exceptions and
            // go through their setters.
            serialStatus = vsPort.SerialStatusDisplay;
            serialParams = vsPort.SerialParams;
            serialReceived = vsPort.SerialReceived.ToString();
            linkedSoftwareDisplay = vsPort.LinkedSoftware;
            DeviceId = vsPort.DeviceId;
            DeviceStatuss = vsPort.DeviceStatusDisplay3;
            netReceived = vsPort.NetReceived.ToString();
            // The subscription comes after the snapshot, so every later port change reaches this
            // object through VsPort_PropertyChanged.
            vsPort.PropertyChanged += VsPort_PropertyChanged;
        }

        protected override void Dispose(bool disposing)
        {
            // disposedValue is inherited. The handler is detached only on the first dispose with
            // disposing true, while base.Dispose runs in every case.
            if (!disposedValue)
            {
                if (disposing)
                {
                    vsPort.PropertyChanged -= VsPort_PropertyChanged;
                }

            }
            base.Dispose(disposing);
        }

        private void VsPort_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Port property names are matched as literal strings, and any name not listed falls to
            // default and changes nothing. A DeviceStatus change is read from
            // DeviceStatusDisplay3. For example, a port SerialReceived of 42 becomes the string
            // "42".
            switch (e.PropertyName)
            {
                case "SerialStatusDisplay":
                    SerialStatus = vsPort.SerialStatusDisplay;
                    break;
                case "SerialParams":
                    SerialParams = vsPort.SerialParams;
                    break;
                case "SerialReceived":
                    SerialReceived = vsPort.SerialReceived.ToString();
                    break;
                case "LinkedSoftware":
                    LinkedSoftwareDisplay = vsPort.LinkedSoftware;
                    break;
                case "DeviceStatus":
                    DeviceStatuss = vsPort.DeviceStatusDisplay3;
                    break;
                case "NetReceived":
                    NetReceived = vsPort.NetReceived.ToString();
                    break;
                default:
                    break;
            }
        }

        private void OnClosing(object obj)
        {
            // Disposing here is what detaches the port event handler, through the Dispose(bool)
            // override.
            Dispose();
        }
    }
}
