using Common.Events;
using Common.Rpc.Grpc.Event;
using Prism.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using UICore.Events;
using UICore.Views;
using UICore.Wpf;
using UICore.Wpf.Domain;
using UICore.Wpf.Mvvm;

namespace UICore.ViewModels
{
    /// <summary>
    /// Data context of DataMonitoringWindow: one row for each chunk of data that the service reports
    /// for the port comName (ServiceEvent 3, MonitoringOriginalData). After a row is added,
    /// MonitoringEvent is published with the window's group id, so that this window (and no other
    /// monitoring window) scrolls to the newest row.
    /// </summary>
    public class DataMonitoringWindowViewModel : BaseViewModel
    {
        /// <summary>The oldest rows are dropped beyond this many.</summary>
        public const int MAX_ROWS = 1000;

        private readonly DataMonitoringWindow owner;
        private readonly string comName;
        private readonly ServiceEvent serviceEvent;
        private readonly MonitoringEvent monitoringEvent;

        public DataMonitoringWindowViewModel(DataMonitoringWindow owner, string comName, string deviceName, IEventAggregator eventAggregator)
        {
            this.owner = owner ?? throw new ArgumentNullException(nameof(owner));
            this.comName = comName ?? throw new ArgumentNullException(nameof(comName));
            if (eventAggregator is null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }

            // The device name is a remark or a device id, and may be empty.
            Title = string.IsNullOrEmpty(deviceName) ? comName : $"{comName} - {deviceName}";

            this.monitoringEvent = eventAggregator.GetEvent<MonitoringEvent>();
            this.serviceEvent = eventAggregator.GetEvent<ServiceEvent>();
            // On the publishing thread, so the chunks are handed to the UI thread in the order the
            // service sent them. The handler only unpacks and posts.
            this.serviceEvent.Subscribe(OnServiceEvent, ThreadOption.PublisherThread, false,
                e => e.EventType == ServiceEventArgs.MONITORING_EVENT_TYPE && e.OriginalData != null);
        }

        public string Title { get; }

        /// <summary>Changed on the UI thread only.</summary>
        public ObservableCollection<MonitoringDataRow> DataList { get; } = new ObservableCollection<MonitoringDataRow>();

        public ICommand ClosingCommand => new AnotherCommandImplementation(_ => Dispose());

        private void OnServiceEvent(ServiceEventArgs e)
        {
            var data = e.OriginalData.Unpack<MonitoringOriginalData>();
            if (data.PortName != comName)
            {
                return;
            }

            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (disposedValue)
                {
                    return;
                }

                DataList.Add(new MonitoringDataRow(data));
                while (DataList.Count > MAX_ROWS)
                {
                    DataList.RemoveAt(0);
                }

                monitoringEvent.Publish(new MonitoringEventArgs(owner.GroupId));
            }));
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposedValue && disposing)
            {
                serviceEvent.Unsubscribe(OnServiceEvent);
            }

            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// One chunk of monitored data. Direction 0 was read from the virtual port (it goes to the
    /// network), 1 came from the network (it goes to the port). Made on the UI thread (it reads the
    /// language dictionary).
    /// </summary>
    public class MonitoringDataRow
    {
        public MonitoringDataRow(MonitoringOriginalData data)
        {
            var bytes = data.Bytes.ToByteArray();
            Time = DateTimeOffset.FromUnixTimeMilliseconds(data.Time).ToLocalTime().ToString("HH:mm:ss.fff");
            Direction = data.Direction == 0
                ? Application.Current.FindResourceSafe<string>("Data_Monitoring_From_Port")
                : Application.Current.FindResourceSafe<string>("Data_Monitoring_From_Net");
            Length = bytes.Length;
            Hex = string.Join(" ", bytes.Select(b => b.ToString("X2")));
            // Printable ASCII as is, every other byte as '.'.
            Text = new string(bytes.Select(b => b >= 0x20 && b < 0x7F ? (char)b : '.').ToArray());
        }

        public string Time { get; }

        public string Direction { get; }

        public int Length { get; }

        public string Hex { get; }

        public string Text { get; }
    }
}
