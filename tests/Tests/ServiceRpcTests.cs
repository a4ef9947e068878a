/*
 * Calls the service's gRPC endpoints through generated clients on the shared Service channel, and
 * checks the results in the service's own store and managers, resolved from Service.Host.
 * StorePorts writes ports straight into the LiteDB store and then starts VsPortManager. The later
 * RPCs list, delete, reset, back up or restore those ports. Every test in ServiceRpcTests shares
 * one host and store, so names differ per test and counts are checked as lower bounds.
 * ServiceShutdownTests stops that host, so its asserts expect failures afterward.
 */
using Common.Events;
using Common.Models;
using Common.Rpc;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Prism.Events;
using ServiceCore.Abstractions;
using ServiceCore.DataStoreage;
using ServiceCore.Utils;
using ServiceCore.VsPortIO;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The service's gRPC answers, called with the generated clients on 127.0.0.1.
    /// </summary>
    public class ServiceRpcTests
    {
        /// <summary>
        /// Both clients reuse the shared Service channel, so they do not own a connection.
        /// </summary>
        private readonly LanDeviceCommand.LanDeviceCommandClient lan = new LanDeviceCommand.LanDeviceCommandClient(Service.Channel);
        private readonly Operation.OperationClient operation = new Operation.OperationClient(Service.Channel);

        private static async Task StorePorts(params string[] names)
        {
            var store = (LiteDbStoreage)Service.Host.ResolveNamed<IDBStoreage>("local");
            foreach (var name in names)
            {
                // Each port gets a fresh free bind port, so ports from different tests do not
                // collide.
                await store.AddVsPort(new VsPortModel { PortName = name, Type = TerminalType.UdpServer, Params = new ChannelParamsModel { BindPort = TestHost.FreePort(), RemoteHost = "127.0.0.1", RemotePort = 9 } });
            }
            // Start runs after all the adds.
            await Service.Host.Resolve<VsPortManager>().Start();
        }

        [Fact]
        public async Task StoredPortsAreListedByPageWithStatusAndCountersReset()
        {
            // Stored in the order COM41, COM40. The assert at 374 shows the listing returns COM40
            // before COM41.
            await StorePorts("COM41", "COM40");
            var page = (await lan.QueryVsPortsByPageAsync(new QueryVsPortsByPageRequest { PageIndex = 1, PageSize = 1 })).Data.Unpack<QueryVsPortsByPageRequestResult>();
            // The store is shared with the other tests, so only a lower bound on the total holds.
            Assert.True(page.TotalCount >= 2);
            var all = (await lan.QueryVsPortsByPageAsync(new QueryVsPortsByPageRequest { PageIndex = 1, PageSize = 100 })).Data.Unpack<QueryVsPortsByPageRequestResult>();
            var ours = all.Data.Where(d => d.PortName == "COM40" || d.PortName == "COM41").ToList();
            Assert.Equal(new[] { "COM40", "COM41" }, ours.Select(d => d.PortName));
            Assert.All(ours, d => Assert.Equal((int)SerialStatus.Stop, d.SerialStatus));

            // Counts 7 received bytes first, so the reset has something to clear.
            Service.Host.Resolve<BytesCounterManager>().AddNetReceived("COM40", 7);
            Assert.Equal(0, (await lan.ResetCounterAsync(new ResetCounterRequest { Names = new[] { "COM40" }.ToRpcList() })).State);
            Assert.Equal((0L, 0L), Service.Host.Resolve<BytesCounterManager>().GetCounter("COM40"));
        }

        [Fact]
        public async Task UnknownOrTakenNamesComeBackAsTheirErrorStates()
        {
            await StorePorts("COM45");
            // Deleting a name that was never stored yields 21004, and editing one at 389 yields
            // the same state.
            Assert.Equal(21004, (await lan.DeleteVsPortChannelByNamesAsync(new DeleteVsPortChannelByNamesRequest { Names = new[] { "COM99" }.ToRpcList() })).State);
            var edit = new EditVsPortChannelRequest { VsPortName = "COM98" };
            edit.SocketParams.Add(0, new VsPortChannelParams { Type = TerminalType.TcpServer, Param = Any.Pack(new TcpServer2VsPortChannelRequest { BindPort = 1 }) });
            Assert.Equal(21004, (await lan.EditVsPortChannelAsync(edit)).State);
            var add = new VsPortChannelRequest { VsPortName = "COM45" };
            add.SocketParams.Add(0, new VsPortChannelParams { Type = TerminalType.TcpServer, Param = Any.Pack(new TcpServer2VsPortChannelRequest { BindPort = 1 }) });
            // COM45 was stored above, so adding it again yields 21001.
            Assert.Equal(21001, (await lan.AddVsPortChannelAsync(add)).State);
        }

        [Fact]
        public async Task ReloadLangReadsTheConfigFileAgain()
        {
            var config = Service.Host.Resolve<Common.Configurations.ConfigHelper>();
            var path = Path.Combine(Path.GetTempPath(), "lanrabex-reload-config.json");
            File.WriteAllText(path, "{\"lang\":\"en\"}");
            // The config is registered from a file that is then rewritten. The second read shows
            // the value only changes after the reload command.
            config.AddJsonFileConfig<Common.Configurations.InternalConfig>("config", path);
            Assert.Equal("en", (await config.GetJsonFileConfigAsync<Common.Configurations.InternalConfig>("config")).Lang);
            File.WriteAllText(path, "{\"lang\":\"zh-CN\"}");
            Assert.Equal(0, (await operation.InvokeAsync(new CommandRequest { Name = "reload lang" })).State);
            Assert.Equal("zh-CN", (await config.GetJsonFileConfigAsync<Common.Configurations.InternalConfig>("config")).Lang);
            // Any other command name, here simple, gets state 20001, not 0.
            Assert.Equal(20001, (await operation.InvokeAsync(new CommandRequest { Name = "simple" })).State);
        }

        [Fact]
        public async Task EventStreamRelaysCountersAndStatusChanges()
        {
            using var call = new EventStream.EventStreamClient(Service.Channel).Subscribe(new Empty());
            var events = call.ResponseStream;
            // Gives the subscription time to be set up before the status change, so the change is
            // not missed.
            await Task.Delay(200);
            Service.Host.Resolve<IoChannelStatusManager>().SetNetStatus("COM47", IoChannelStatus.Connected);
            bool status = false, counters = false;
            // Each MoveNext gets its own 5 s cancel, so a silent stream ends the loop instead of
            // hanging the test. The loop stops as soon as both event kinds have been seen.
            while (!(status && counters) && await events.MoveNext(new System.Threading.CancellationTokenSource(5000).Token))
            {
                var e = events.Current;
                // Event type 1 must carry the Connected status that was just set. Event type 2
                // counts as a counter event with no check on its contents.
                status |= e.EventType == 1 && e.OriginalData.Unpack<IoChannelChangedOriginalData>().NewData.NetStatus == (int)IoChannelStatus.Connected;
                counters |= e.EventType == 2;
            }
            Assert.True(status && counters);
        }
    
        /// <summary>
        /// Operation and path travel as one comma-joined string in SwitchModeArgs.Mode.
        /// </summary>
        private Task<CommandResult> FileCommand(string op, string file) =>
            operation.InvokeAsync(new CommandRequest { Name = "FileRestore_Backup", Args = Any.Pack(new SwitchModeArgs { Mode = $"{op},{file}" }) }).ResponseAsync;

        /// <summary>
        /// Only the first 100 ports are read, which is enough for the names checked here.
        /// </summary>
        private async Task<string[]> PortNames() =>
            (await lan.QueryVsPortsByPageAsync(new QueryVsPortsByPageRequest { PageIndex = 1, PageSize = 100 })).Data.Unpack<QueryVsPortsByPageRequestResult>().Data.Select(d => d.PortName).ToArray();

        [Fact]
        public async Task BackupThenRestoreBringsPortsBackAndRefusesAClash()
        {
            await StorePorts("COM50");
            var store = (LiteDbStoreage)Service.Host.ResolveNamed<IDBStoreage>("local");
            var archive = Path.Combine(Path.GetTempPath(), $"lanrabex-{Guid.NewGuid():N}.lanrabex5db");
            var kit = new ServiceTestKit();
            // The client's RPC manager is pointed at the service's port, taken from the text after
            // the last colon of the channel target.
            using var client = new UICore.Rpc.RpcClientManager(kit.Logger, kit.EventAggregator, new Common.Configurations.ConfigHelper().Set("rpcport", new Common.Configurations.RpcPortConfig { Port = int.Parse(Service.Channel.ResolvedTarget.Split(':').Last()) }));
            var manager = new UICore.Utils.RPCLiteDBImOrExManager(client);

            // A backup into a folder that does not exist fails, and the caller hears of it.
            Assert.ThrowsAny<Exception>(() => manager.BackupSpInfo(Path.Combine(Path.GetTempPath(), $"lanrabex-{Guid.NewGuid():N}", "a.lanrabex5db")));
            // The backup runs through the service command. The restore at 447 runs through the
            // client manager, reading the same file.
            Assert.Equal(0, (await FileCommand("backup", archive)).State);
            Assert.Equal(0, (await lan.DeleteVsPortChannelByNamesAsync(new DeleteVsPortChannelByNamesRequest { Names = new[] { "COM50" }.ToRpcList() })).State);
            Assert.DoesNotContain("COM50", await PortNames());
            await manager.RestoreSpInfo(archive);
            Assert.Contains("COM50", await PortNames());

            // A stored port named as a serial port of this machine (not one of ours) clashes; a
            // machine that lists no serial port has no name to clash with.
            if (SerialPort.GetPortNames().FirstOrDefault() is string systemPort)
            {
                await store.AddVsPort(new VsPortModel { PortName = systemPort, Type = TerminalType.UdpServer, Params = new ChannelParamsModel() });
                Assert.Equal(0, (await FileCommand("backup", archive)).State);
                await store.DeleteVsPorts(new[] { systemPort });
                var clash = await FileCommand("restore", archive);
                // The clash returns 22001 with the clashing name in Error, and that port is not
                // restored.
                Assert.Equal((22001, systemPort), (clash.State, clash.Error));
                Assert.DoesNotContain(systemPort, await PortNames());
            }

            // A file that is no archive of the service is refused.
            File.WriteAllText(archive, "no archive");
            // Overwriting the same archive path with plain text makes the restore throw.
            await Assert.ThrowsAnyAsync<Exception>(() => manager.RestoreSpInfo(archive));
        }

        [Fact]
        public async Task UpdateCheckPublishesTheNewerVersion()
        {
            // Every path gets the same version reply, so ApiPath only has to point at this server.
            using var server = new Cloud(path => (200, "{\"version\":\"v99.0.0\",\"versionNum\":\"99.0.0\",\"path\":\"\",\"advice\":0}"));
            var updateManager = Service.Host.Resolve<UpdateManager>();
            Service.Host.Resolve<Common.Configurations.ConfigHelper>().Set("update", new Common.AutoUpdate.Configurations.UpdateConfig { ApiPath = server.Url + "/version" });
            var events = new BlockingCollection<ServiceEventArgs>();
            // The filter passes only type 4 events. Passing true keeps a strong reference to
            // events.Add, so the subscription is not dropped as a weak reference.
            Service.Host.Resolve<IEventAggregator>().GetEvent<ServiceEvent>().Subscribe(events.Add, ThreadOption.PublisherThread, true, e => e.EventType == 4);

            // The private timer callback is called directly through reflection with a null state,
            // so no timer period has to pass.
            typeof(UpdateManager).GetMethod("CheckTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(updateManager, new object[] { null });

            // The event is published from the check itself, so this waits at most 5 s for it.
            Assert.True(events.TryTake(out var e, 5000));
            var data = e.OriginalData.Unpack<UpdateCheckedOriginalData>();
            Assert.Equal(("v99.0.0", 0), (data.Version, data.Advice));
        }
    }

    /// <summary>
    /// A named xUnit collection that holds the shutdown test class.
    /// </summary>
    [CollectionDefinition("service shutdown")]
    public class ServiceShutdownCollection
    {
    }

    [Collection("service shutdown")]
    public class ServiceShutdownTests
    {
        [Fact]
        public async Task ShutdownStopsTheHostAndItsServer()
        {
            var operation = new Operation.OperationClient(Service.Channel);
            // After the host stops, kernel32's console event (Windows only) ends the call.
            await Assert.ThrowsAsync<RpcException>(async () => await operation.InvokeAsync(new CommandRequest { Name = "shutdown" }, deadline: DateTime.UtcNow.AddSeconds(10)));
            // After the shutdown the shared container is disposed, so any resolve throws. That is
            // why this test is kept apart from the others.
            Assert.Throws<ObjectDisposedException>(() => Service.Host.Resolve<Common.Configurations.ConfigHelper>());
            // The server is gone too, so a ping fails instead of answering.
            await Assert.ThrowsAsync<RpcException>(async () => await new Common.Rpc.Grpc.Status.ServiceStatus.ServiceStatusClient(Service.Channel).PingAsync(new Empty(), deadline: DateTime.UtcNow.AddSeconds(3)));
        }
    }
}
