/*
 * Checks the LiteDB-backed stores. Ports and global channel params written through one store must
 * survive a close and reload, or be read back by a fresh manager. VsPortManager must list the
 * stored ports by page with a stopped status. Each test starts from cleared data: the constructor
 * wipes it, and xUnit builds a new class instance for each test.
 */
using Common.Models;
using Common.Rpc.Grpc.Device;
using ServiceCore.DataStoreage;
using ServiceCore.VsPortIO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    public class StoreTests
    {
        private readonly ServiceTestKit kit = new ServiceTestKit();
        private readonly TestEnvOption env = new TestEnvOption();

        public StoreTests()
        {
            env.ClearData();
        }

        /// <summary>
        /// Each port gets its own free remote port so the two entries differ, and its remark is the
        /// name prefixed with r, which the listing checks rely on.
        /// </summary>
        private static VsPortModel Port(string name, int remotePort) => new VsPortModel
        {
            PortName = name,
            Remark = "r" + name,
            Type = TerminalType.TcpClient,
            Params = new ChannelParamsModel { RemoteHost = "127.0.0.1", RemotePort = remotePort, KeepAlive = KeepAliveType.Disable }
        };

        [Fact]
        public async Task StoredPortsComeBackAfterReloadAndManagerListsThemWithStatus()
        {
            var store = new LiteDbStoreage(env);
            // COM31 is added before COM30, so the unsorted listing check shows the order comes
            // from the name and not from insertion.
            await store.AddVsPort(Port("COM31", TestHost.FreePort()));
            await store.AddVsPort(Port("COM30", TestHost.FreePort()));
            // Closing and reopening the file makes the next read come from the reopened file
            // rather than the instance that did the writes.
            store.CloseCurrentDbFile();
            store.LoadCurrentDbFile();
            Assert.Equal(new[] { "COM30", "COM31" }, (await store.GetVsPorts()).Select(p => p.PortName).OrderBy(n => n));

            var global = new GlobalSettingManager(kit.Logger, new GlobalLiteDbStoreage(env));
            await global.Start();
            var manager = new VsPortManager(kit.Logger, store, global, kit.SaeaManager, kit.HcPool, kit.IoStatus, kit.Counters, kit.EventAggregator, new InlineDispatcher());
            await manager.Start();

            // Page 1 with size 10 covers both ports, so the total is 2 and the page holds both.
            var (total, data) = manager.QueryByPage(1, 10);
            Assert.Equal(2, total);
            Assert.Equal(new[] { "COM30", "COM31" }, data.Select(d => d.PortName));
            // Ports loaded at start are listed but not opened, so each reports Stop.
            Assert.All(data, d => Assert.Equal((int)SerialStatus.Stop, d.SerialStatus));
            Assert.Equal("rCOM31", data[1].Remark);
            Assert.Equal(TerminalType.TcpClient, data[1].HandlerParams.Single().Type);
            store.CloseCurrentDbFile();
        }

        [Fact]
        public async Task GlobalParamsStartAsDefaultsThenReadBackWhatWasSet()
        {
            var manager = new GlobalSettingManager(kit.Logger, new GlobalLiteDbStoreage(env));
            await manager.Start();
            // With cleared data, a started manager reports a PackageTime of 0.
            Assert.Equal(0, manager.GetGlobalChannelParams().PackageTime);

            // Only the Packagetime and Keepalive flags are set, so PackageLength 99 is ignored and
            // reads back as 0 through a fresh manager.
            await manager.SetGlobalChannelParams(new SetGlobalChannelParamsRequest { Type = GlobalChannelParamsType.Packagetime | GlobalChannelParamsType.Keepalive, PackageTime = 40, KeepAlive = true, PackageLength = 99 });

            var again = new GlobalSettingManager(kit.Logger, new GlobalLiteDbStoreage(env));
            await again.Start();
            var read = again.GetGlobalChannelParams();
            Assert.Equal((40, true, 0), (read.PackageTime, read.KeepAlive, read.PackageLength));
        }
    }
}
