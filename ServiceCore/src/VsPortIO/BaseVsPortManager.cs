/*
 * Holds the ports of one LiteDB-backed store in memory, keyed by port name, and runs one
 * StandardIoChannel per port. Start loads the stored models and tries each one; a failure is
 * logged and the port stays listed but not running, for Recover to retry. Add, edit and delete
 * change the dictionary and the channel, and write to the store; session ports are never stored. A
 * subclass only supplies the network handler; AddHandlers places it after the byte counter.
 * Queries sort by NumericStringComparer and attach live counters and status.
 */
using Common.Abstractions;
using Common.Exceptions;
using Common.Rpc.Grpc.Device;
using Common.Utils;
using Prism.Events;
using ServiceCore.Abstractions;
using ServiceCore.DataStoreage;
using ServiceCore.VsPortIO.Handlers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;

namespace ServiceCore.VsPortIO
{
    /// <summary>
    /// The ports of one store: each stored port gets its virtual port and channel, and every
    /// change is written to the store first.
    /// </summary>
    public abstract class BaseVsPortManager
    {
        internal class VsPort
        {
            public VsPortModel Model;
            public StandardIoChannel Channel;
            public bool Running;
            /// <summary>
            /// A port of an AddSingleVsPortChannel session: listed while the session lasts, never
            /// stored, and started with its virtual port alone (the session links its cloud end).
            /// </summary>
            public bool Session;
        }

        /// <summary>
        /// The key always equals Model.PortName; Add and Edit keep the two in step.
        /// </summary>
        internal readonly ConcurrentDictionary<string, VsPort> ports = new ConcurrentDictionary<string, VsPort>();
        private protected readonly BaseLiteDbStoreage store;
        /// <summary>
        /// Created on the first port start and then shared by every virtual port of this manager.
        /// </summary>
        private System.Windows.Forms.Panel panel;

        private protected readonly ISimpleLogger logger;
        private protected readonly GlobalSettingManager globalSettingManager;
        private protected readonly HandlerContextPool hcPool;
        private protected readonly IoChannelStatusManager ioChannelStatusManager;
        private protected readonly BytesCounterManager bytesCounterManager;
        private protected readonly IEventAggregator eventAggregator;
        private protected readonly IDispatcher dispatcher;

        private protected BaseVsPortManager(ISimpleLogger logger, IDBStoreage store, GlobalSettingManager globalSettingManager, HandlerContextPool hcPool, IoChannelStatusManager ioChannelStatusManager, BytesCounterManager bytesCounterManager, IEventAggregator eventAggregator, IDispatcher dispatcher)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // The cast comes before the null check: a null store passes the cast and raises
            // ArgumentNullException, while any other IDBStoreage type raises InvalidCastException.
            this.store = (BaseLiteDbStoreage)store ?? throw new ArgumentNullException(nameof(store));
            this.globalSettingManager = globalSettingManager ?? throw new ArgumentNullException(nameof(globalSettingManager));
            this.hcPool = hcPool ?? throw new ArgumentNullException(nameof(hcPool));
            this.ioChannelStatusManager = ioChannelStatusManager ?? throw new ArgumentNullException(nameof(ioChannelStatusManager));
            this.bytesCounterManager = bytesCounterManager ?? throw new ArgumentNullException(nameof(bytesCounterManager));
            this.eventAggregator = eventAggregator ?? throw new ArgumentNullException(nameof(eventAggregator));
            // May be null; it is handed to each channel as is.
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// The network end of a port's channel.
        /// </summary>
        private protected abstract IHandler CreateNetHandler(VsPortModel model, ChannelParams globalParams);

        /// <summary>
        /// Lists the stored ports and starts each one; a port that fails to start stays listed
        /// and is tried again by Recover.
        /// </summary>
        public virtual async Task Start()
        {
            foreach (var model in await store.GetVsPorts())
            {
                var port = new VsPort { Model = model };
                // A duplicate stored name, or a name already listed from an earlier Start, is
                // skipped and not started.
                if (ports.TryAdd(model.PortName, port))
                {
                    await TryStartPort(port);
                }
            }
        }

        /// <summary>
        /// Starts again every listed port that is not running.
        /// </summary>
        public virtual async Task Recover()
        {
            // The not-running set is copied before any start is awaited.
            foreach (var port in ports.Values.Where(p => !p.Running).ToList())
            {
                await TryStartPort(port);
            }
        }

        /// <summary>
        /// Stops every port and forgets them; the store keeps them.
        /// </summary>
        public void RemoveAllVirtualPort()
        {
            // Names are copied first. TryRemove returns false if another call already took a port,
            // so no port is stopped twice.
            foreach (var name in ports.Keys.ToList())
            {
                if (ports.TryRemove(name, out var port))
                {
                    // Blocks the calling thread until each channel has stopped.
                    StopPort(port).GetAwaiter().GetResult();
                }
            }
        }

        public string[] GetVirtualPortNames() => Ordered(_ => true).Select(p => p.Model.PortName).ToArray();

        internal async Task AddVsPort(VsPortModel model, bool session = false)
        {
            // A name is refused if it is listed or is a serial port of this machine. The TryAdd
            // below refuses a name added between this check and the insert.
            if (IsTaken(model.PortName))
            {
                throw new VirtualPortExistException(model.PortName);
            }
            var port = new VsPort { Model = model, Session = session };
            if (!ports.TryAdd(model.PortName, port))
            {
                throw new VirtualPortExistException(model.PortName);
            }
            try
            {
                await StartPort(port);
            }
            catch
            {
                // A failed start leaves nothing listed or stored; StartPort has already stopped
                // the channel.
                ports.TryRemove(model.PortName, out _);
                throw;
            }
            // The port is stored only after it started.
            if (!session)
            {
                await store.AddVsPort(model);
            }
        }

        internal async Task EditVsPort(string name, VsPortModel model)
        {
            // An unknown name throws KeyNotFoundException before anything is stopped.
            var port = GetPort(name);
            // Keeping the same name skips the check, so an edit without a rename is always
            // allowed.
            if (name != model.PortName && IsTaken(model.PortName))
            {
                throw new VirtualPortExistException(model.PortName);
            }
            // Order: stop and unlist the old port, list the new one, store, then start. If the
            // start throws, the edited port stays listed and stored but not running, so Recover
            // retries it.
            await StopPort(port);
            ports.TryRemove(name, out _);
            // Built without Session, so the edited port gets handlers on start.
            var edited = new VsPort { Model = model };
            ports[model.PortName] = edited;
            await store.UpdateVsPort(name, model);
            await StartPort(edited);
        }

        internal async Task DeleteVsPorts(IEnumerable<string> names)
        {
            // All names are resolved first, so one unknown name throws before any port is removed.
            var found = names.Select(GetPort).ToList();
            foreach (var port in found)
            {
                ports.TryRemove(port.Model.PortName, out _);
                await StopPort(port);
                ioChannelStatusManager.Remove(port.Model.PortName);
            }
            // Only non-session names are deleted from the store, but counters are cleared for
            // every removed port.
            await store.DeleteVsPorts(found.Where(p => !p.Session).Select(p => p.Model.PortName));
            bytesCounterManager.Clear(found.Select(p => p.Model.PortName).ToArray());
        }

        /// <summary>
        /// ToArray runs every lookup before Clear, so an unknown name throws before any counter is
        /// reset.
        /// </summary>
        internal void ResetCounter(IEnumerable<string> names) => bytesCounterManager.Clear(names.Select(n => GetPort(n).Model.PortName).ToArray());

        /// <summary>
        /// The ports in name order with their live state; pageIndex counts from 1.
        /// </summary>
        internal (long totalCount, List<VsPortRpcModel> data) QueryByPage(int pageIndex, int pageSize)
        {
            var all = Ordered(_ => true).ToList();
            // Example: 25 ports with pageIndex 2 and pageSize 10 skip 10 and take 10, giving the
            // 11th to 20th. A pageIndex of 0 or less acts as 1. totalCount is always the full
            // count.
            return (all.Count, all.Skip(Math.Max(pageIndex - 1, 0) * pageSize).Take(pageSize).Select(ToRpc).ToList());
        }

        internal List<VsPortRpcModel> Query(Func<VsPortModel, bool> predicate) => Ordered(predicate).Select(ToRpc).ToList();

        private IEnumerable<VsPort> Ordered(Func<VsPortModel, bool> predicate) => ports.Values.Where(p => predicate(p.Model)).OrderBy(p => p.Model.PortName, new NumericStringComparer());

        /// <summary>
        /// A name is taken by a listed port or by a serial port of this machine.
        /// </summary>
        private bool IsTaken(string name) => ports.ContainsKey(name) || SerialPort.GetPortNames().Contains(name);

        internal void ChangeGlobalChannelParams(ChannelParams globalParams)
        {
            // Stopped ports are skipped; StartPort reads the current global params, so they pick
            // them up when they next start.
            foreach (var port in ports.Values.Where(p => p.Running))
            {
                port.Channel.ChangeGlobalChannelParams(globalParams);
            }
        }

        internal VsPortRpcModel ToRpc(VsPort port)
        {
            var m = port.Model;
            var counter = bytesCounterManager.GetCounter(m.PortName);
            var rpc = new VsPortRpcModel
            {
                Name = m.PortName,
                PortName = m.PortName,
                Remark = m.Remark ?? string.Empty,
                Mac = m.Mac ?? string.Empty,
                AutoCreatSPFlag = m.AutoCreatSPFlag ?? string.Empty,
                VsPortParams = m.ToVsPortParams(),
                SerialReceived = counter.serialReceived,
                NetReceived = counter.netReceived
            };
            // A model without Params adds no handler params.
            var handlerParams = m.Params?.ToRpc(m.Type);
            if (handlerParams != null)
            {
                rpc.HandlerParams.Add(handlerParams);
            }
            return ioChannelStatusManager.Fill(rpc);
        }

        private protected VsPort GetPort(string name) => ports.TryGetValue(name, out var port) ? port : throw new KeyNotFoundException($"{name} not found.");

        private async Task StartPort(VsPort port)
        {
            // Read on every start, so a restarted port uses the globals in force at that time.
            var global = globalSettingManager.GetGlobalChannelParams();
            var vsPortParams = port.Model.ToVsPortParams();
            // The creator builds the VirtualSerialPort only when the channel asks for it.
            var creator = new VsPortCreator(port.Model.PortName, name => Task.FromResult(new VirtualSerialPort(logger, name, panel ??= new System.Windows.Forms.Panel(), vsPortParams, global)));
            var channel = new StandardIoChannel(creator, vsPortParams, global, logger, hcPool, ioChannelStatusManager, eventAggregator, dispatcher);
            if (!port.Session)
            {
                AddHandlers(channel, port.Model, global);
            }
            // Set before starting, so StopPort can reach the channel later even if this start
            // fails.
            port.Channel = channel;
            try
            {
                await channel.Start();
                // Running turns true only once the channel has started.
                port.Running = true;
            }
            catch
            {
                // Stops the half-started channel before the error reaches the caller.
                await channel.Stop();
                throw;
            }
        }

        /// <summary>
        /// The handlers after the virtual port: the byte counter, then the network end.
        /// </summary>
        private protected void AddHandlers(StandardIoChannel channel, VsPortModel model, ChannelParams global)
        {
            channel.AddHandler(new BytesCounterHandler(logger, hcPool, bytesCounterManager, eventAggregator));
            channel.AddHandler(CreateNetHandler(model, global));
        }

        private async Task TryStartPort(VsPort port)
        {
            try
            {
                await StartPort(port);
            }
            catch (Exception ex)
            {
                // The error is only logged; Running stays false, so Recover picks the port up.
                logger.Error($"start {port.Model.PortName} failed", ex, GetType().Name);
            }
        }

        private static async Task StopPort(VsPort port)
        {
            // Channel is null only when StartPort threw before assigning it; such a port has
            // nothing to stop.
            if (port.Channel != null)
            {
                port.Running = false;
                await port.Channel.Stop();
            }
        }
    }
}
