/*
 * Keeps one VsPortRpcModel per port name and publishes each change as a service event. Every Set
 * method goes through Change, which creates the entry on first use and applies the edit under the
 * entry's lock. Change then clones the entry and publishes the clone, tagged with the changed
 * field's type. Fill copies an entry into a query result under the same lock. Device status from
 * the event aggregator is forwarded as its own event without touching the dictionary.
 */
using Common.Events;
using Common.Models;
using Common.Rpc;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Prism.Events;
using System.Collections.Concurrent;

namespace ServiceCore.VsPortIO
{
    /// <summary>
    /// The live state of each port: serial side, linked program, network side. Every change is
    /// published as service event 1 with the fields it changed.
    /// </summary>
    internal class IoChannelStatusManager
    {
        /// <summary>
        /// Keyed by port name. Entries appear only through Change and leave only through Remove.
        /// </summary>
        private readonly ConcurrentDictionary<string, VsPortRpcModel> status = new ConcurrentDictionary<string, VsPortRpcModel>();
        private readonly ServiceEvent serviceEvent;

        public IoChannelStatusManager(IEventAggregator eventAggregator)
        {
            this.serviceEvent = eventAggregator.GetEvent<ServiceEvent>();
            eventAggregator.GetEvent<DeviceStatusChangedEvent>().Subscribe(OnDeviceStatusChanged);
        }

        public void SetSerialStatus(string port, SerialStatus serialStatus) => Change(port, IoChannelChangedOriginalDataType.SerialStatus, s => s.SerialStatus = (int)serialStatus);

        public void SetSerialParams(string port, string serialParams) => Change(port, IoChannelChangedOriginalDataType.SerialParams, s => s.SerialParams = serialParams);

        public void SetLinkedSoftware(string port, string linkedSoftware) => Change(port, IoChannelChangedOriginalDataType.LinkedSoftware, s => s.LinkedSoftware = linkedSoftware ?? string.Empty);

        public void SetNetStatus(string port, IoChannelStatus netStatus) => Change(port, IoChannelChangedOriginalDataType.NetStatus, s => s.NetStatus = (int)netStatus);

        public void SetConnectedClientCount(string port, int count) => Change(port, IoChannelChangedOriginalDataType.ConnectedClientCount, s => s.ConnectedClientCount = count);

        public void SetDeviceStatus(string port, DeviceStatus deviceStatus) => Change(port, IoChannelChangedOriginalDataType.DeviceStatus, s => s.DeviceStatus = (int)deviceStatus);

        /// <summary>
        /// Drops the entry without publishing anything. A later Set recreates it with only PortName
        /// filled.
        /// </summary>
        public void Remove(string port) => status.TryRemove(port, out _);

        /// <summary>
        /// Copies the port's live state into a query result.
        /// </summary>
        public VsPortRpcModel Fill(VsPortRpcModel model)
        {
            // A port with no entry leaves the model as it was passed in.
            if (status.TryGetValue(model.PortName, out var s))
            {
                lock (s)
                {
                    model.SerialStatus = s.SerialStatus;
                    model.SerialParams = s.SerialParams;
                    model.LinkedSoftware = s.LinkedSoftware;
                    model.NetStatus = s.NetStatus;
                    model.ConnectedClientCount = s.ConnectedClientCount;
                    model.DeviceStatus = s.DeviceStatus;
                }
            }
            return model;
        }

        /// <summary>
        /// A cloud device's status goes out as service event 0xB, with the device id in PortNames.
        /// </summary>
        private void OnDeviceStatusChanged(DeviceStatusChangedEventArgs e) => serviceEvent.Publish(new ServiceEventArgs(ServiceEventArgs.STATUS_CHANGED_EVENT2_TYPE, new IoChannelChangedOriginalData
        {
            PortNames = new[] { e.Sn }.ToRpcList(),
            Type = (int)IoChannelChangedOriginalDataType.DeviceStatus,
            NewData = new VsPortRpcModel { DeviceStatus = (int)e.Status }
        }));

        private void Change(string port, IoChannelChangedOriginalDataType type, System.Action<VsPortRpcModel> change)
        {
            // GetOrAdd may run the factory more than once under contention, but only one model is
            // stored, and that one is locked.
            var s = status.GetOrAdd(port, p => new VsPortRpcModel { PortName = p });
            VsPortRpcModel newData;
            lock (s)
            {
                change(s);
                // Cloned inside the lock so the snapshot holds no half-applied change, and
                // publishing happens after the lock is released. Each call publishes even when the
                // value is unchanged. NewData carries every field, with Type naming the one that
                // changed.
                newData = s.Clone();
            }
            serviceEvent.Publish(new ServiceEventArgs(1, new IoChannelChangedOriginalData
            {
                PortNames = new[] { port }.ToRpcList(),
                Type = (int)type,
                NewData = newData
            }));
        }
    }
}
