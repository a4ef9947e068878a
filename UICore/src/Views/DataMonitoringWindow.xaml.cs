/*
 * Code-behind for a monitoring window that scrolls its data grid to the last row as
 * MonitoringEvent messages arrive. Each instance takes a distinct group id from a static counter.
 * The event-aggregator constructor subscribes on a background thread with a filter, so only events
 * carrying that id reach this window. The handler marshals its grid work to the UI thread, and
 * closing the window unsubscribes.
 */
using Prism.Events;
using UICore.Events;
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using UICore.Wpf;

namespace UICore.Views
{
    /// <summary>
    /// DataMonitoringWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DataMonitoringWindow : MahApps.Metro.Controls.MetroWindow
    {
        private readonly MonitoringEvent? monitoringEvent;
        private readonly int groupId;
        /// <summary>
        /// Shared by all instances and incremented atomically, so windows created on different
        /// threads still get distinct ids, starting at 1.
        /// </summary>
        private static int GroupIdIndex;

        public DataMonitoringWindow()
        {
            InitializeComponent();
            groupId = Interlocked.Increment(ref GroupIdIndex);
        }

        public int GroupId => this.groupId;

        public DataMonitoringWindow(IEventAggregator eventAggregator)
            : this()
        {
            if (eventAggregator is null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }

            this.monitoringEvent = eventAggregator.GetEvent<MonitoringEvent>();
            // keepSubscriberReferenceAlive is false, so the aggregator keeps only a weak reference
            // to this window.
            this.monitoringEvent.Subscribe(OnMonitoring, ThreadOption.BackgroundThread, false, (e => e.GroupId == this.groupId));
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The event is null when the parameterless constructor was used, hence the conditional
            // call.
            this.monitoringEvent?.Unsubscribe(OnMonitoring);

            base.OnClosing(e);
        }

        private void OnMonitoring(MonitoringEventArgs e)
        {
            try
            {
                App.Current.Invoke(() =>
                {
                    // The grid belongs to the UI thread, so its count is read there.
                    if (this.dgData.Items.Count <= 0)
                    {
                        return;
                    }

                    // Scrolls to the newest row.
                    this.dgData.ScrollIntoView(this.dgData.Items[this.dgData.Items.Count - 1]);
                    this.dgData.UpdateLayout();
                });
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
