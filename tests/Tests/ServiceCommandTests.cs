using Common.Events;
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
    /// The service's Invoke commands and its update check.
    /// </summary>
    public class ServiceCommandTests
    {
        private readonly Operation.OperationClient operation = new Operation.OperationClient(Service.Channel);
        private readonly LanDeviceCommand.LanDeviceCommandClient lan = new LanDeviceCommand.LanDeviceCommandClient(Service.Channel);

        private Task<CommandResult> FileCommand(string op, string file) =>
            operation.InvokeAsync(new CommandRequest { Name = "FileRestore_Backup", Args = Any.Pack(new SwitchModeArgs { Mode = $"{op},{file}" }) }).ResponseAsync;

        private async Task<string[]> PortNames() =>
            (await lan.QueryVsPortsByPageAsync(new QueryVsPortsByPageRequest { PageIndex = 1, PageSize = 100 })).Data.Unpack<QueryVsPortsByPageRequestResult>().Data.Select(d => d.PortName).ToArray();

        [Fact]
        public async Task BackupThenRestoreBringsPortsBackAndRefusesAClash()
        {
            var store = (LiteDbStoreage)Service.Host.ResolveNamed<IDBStoreage>("local");
            await store.AddVsPort(new VsPortModel { PortName = "COM50", Type = TerminalType.UdpServer, Params = new ChannelParamsModel { BindPort = TestHost.FreePort(), RemoteHost = "127.0.0.1", RemotePort = 9 } });
            await Service.Host.Resolve<VsPortManager>().Start();
            var archive = Path.Combine(Path.GetTempPath(), $"lanrabex-{Guid.NewGuid():N}.lanrabex5db");

            Assert.Equal(0, (await FileCommand("backup", archive)).State);
            Assert.Equal(0, (await lan.DeleteVsPortChannelByNamesAsync(new DeleteVsPortChannelByNamesRequest { Names = new[] { "COM50" }.ToRpcList() })).State);
            Assert.DoesNotContain("COM50", await PortNames());
            Assert.Equal(0, (await FileCommand("restore", archive)).State);
            Assert.Contains("COM50", await PortNames());

            // A stored port named as a serial port of this machine (not one of ours) clashes.
            var systemPort = SerialPort.GetPortNames().First();
            await store.AddVsPort(new VsPortModel { PortName = systemPort, Type = TerminalType.UdpServer, Params = new ChannelParamsModel() });
            Assert.Equal(0, (await FileCommand("backup", archive)).State);
            await store.DeleteVsPorts(new[] { systemPort });
            var clash = await FileCommand("restore", archive);
            Assert.Equal((22001, systemPort), (clash.State, clash.Error));
            Assert.DoesNotContain(systemPort, await PortNames());
        }

        [Fact]
        public async Task UpdateCheckPublishesTheNewerVersion()
        {
            using var server = new Cloud(path => (200, "{\"version\":\"v99.0.0\",\"versionNum\":\"99.0.0\",\"path\":\"\",\"advice\":0}"));
            var updateManager = Service.Host.Resolve<UpdateManager>();
            Service.Host.Resolve<Common.Configurations.ConfigHelper>().Set("update", new Common.AutoUpdate.Configurations.UpdateConfig { ApiPath = server.Url + "/version" });
            var events = new BlockingCollection<ServiceEventArgs>();
            Service.Host.Resolve<IEventAggregator>().GetEvent<ServiceEvent>().Subscribe(events.Add, ThreadOption.PublisherThread, true, e => e.EventType == 4);

            typeof(UpdateManager).GetMethod("CheckTimer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(updateManager, new object[] { null });

            Assert.True(events.TryTake(out var e, 5000));
            var data = e.OriginalData.Unpack<UpdateCheckedOriginalData>();
            Assert.Equal(("v99.0.0", 0), (data.Version, data.Advice));
        }
    }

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
            Assert.Throws<ObjectDisposedException>(() => Service.Host.Resolve<Common.Configurations.ConfigHelper>());
            await Assert.ThrowsAsync<RpcException>(async () => await new Common.Rpc.Grpc.Status.ServiceStatus.ServiceStatusClient(Service.Channel).PingAsync(new Empty(), deadline: DateTime.UtcNow.AddSeconds(3)));
        }
    }
}
