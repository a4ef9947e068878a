/*
 * Exercises the client side's RPC wrappers against the running service. Each manager is an
 * RpcClientManager built from a ConfigHelper that holds only the RPC port, and the tests wait on
 * its Available or EventRegisted flag where they need the link up. One test points a manager at an
 * unused port to see it report unavailable. Another runs its own gRPC server with a scripted
 * CloudDeviceCommand session, so that a failure state reaches RpcVsPortCloudManager. The manager
 * made in the constructor is disposed after each test.
 */
using Common.Authorization;
using Common.Configurations;
using Common.Events;
using Common.Models;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Common;
using Common.Rpc.Grpc.Device;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Prism.Events;
using ServiceCore.VsPortIO;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using UICore.Authorization;
using UICore.CloudAPIs;
using UICore.Rpc;
using UICore.VsPortIO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The client's own RPC classes against the service on 127.0.0.1.
    /// </summary>
    public class ClientRpcTests : IDisposable
    {
        private readonly ServiceTestKit kit = new ServiceTestKit();
        private readonly RpcClientManager client;

        public ClientRpcTests()
        {
            client = Connect(Service.Channel.ResolvedTarget.Split(':').Last());
        }

        private RpcClientManager Connect(string port)
        {
            // The port is the only setting given; int.Parse throws here if the string is not a
            // number.
            var config = new ConfigHelper().Set("rpcport", new RpcPortConfig { Port = int.Parse(port) });
            return new RpcClientManager(kit.Logger, kit.EventAggregator, config);
        }

        /// <summary>
        /// xUnit gives each test a fresh instance, so this closes the manager of the test that just
        /// ran; managers made by Connect inside a test are closed by their using.
        /// </summary>
        public void Dispose() => client.Dispose();

        [Fact]
        public async Task LanClientSetsAndReadsGlobalParamsAndListsPorts()
        {
            Assert.True(await TestHost.Becomes(() => client.Available));
            // The Packagetime value 25 set here is read back on the next line through the same
            // command client.
            Assert.Equal(0, (await client.GetLanDeviceCommandClient().SetGlobalChannelParams(new SetGlobalChannelParamsRequest { Type = GlobalChannelParamsType.Packagetime, PackageTime = 25 })).State);
            Assert.Equal(25, (await client.GetLanDeviceCommandClient().GetGlobalChannelParams(new Empty())).PackageTime);
            var page = await client.GetLanDeviceCommandClient().QueryVsPortsByPageAsync(new QueryVsPortsByPageRequest { PageIndex = 1, PageSize = 100 });
            // With a page size of 100 the one page holds every port as long as there are at most
            // 100, so its item count equals TotalCount.
            Assert.Equal(page.TotalCount, page.Data.Count);
        }

        [Fact]
        public async Task ClientRepublishesTheServiceEvents()
        {
            var events = new BlockingCollection<ServiceEventArgs>();
            // The subscription holds the collection's Add strongly (keepSubscriberReferenceAlive
            // true) and lets through only events whose EventType is 1.
            kit.EventAggregator.GetEvent<ServiceEvent>().Subscribe(events.Add, ThreadOption.PublisherThread, true, e => e.EventType == 1);
            Assert.True(await TestHost.Becomes(() => client.EventRegisted));
            // Changing a port's net status on the service's own IoChannelStatusManager must come
            // back to the client as a ServiceEvent carrying the channel change.
            Service.Host.Resolve<IoChannelStatusManager>().SetNetStatus("COM70", IoChannelStatus.Connecting);
            // TryTake waits up to 5000 ms; the event's OriginalData is an Any whose unpacked port
            // list must hold just COM70.
            Assert.True(events.TryTake(out var e, 5000));
            Assert.Equal("COM70", e.OriginalData.Unpack<Common.Rpc.Grpc.Event.IoChannelChangedOriginalData>().PortNames.List.Single());
        }

        [Fact]
        public async Task NothingListeningIsReportedUnavailable()
        {
            // Nothing listens on a port from TestHost.FreePort, so this manager cannot connect.
            using var nowhere = Connect(TestHost.FreePort().ToString());
            nowhere.SkipCurrentPingLoop();
            await Task.Delay(1000);
            Assert.False(nowhere.Available);
        }

        [Fact]
        public async Task PasswordLoginAndCloudDeviceListGoThroughTheService()
        {
            // await using disposes the cloud environment asynchronously when the test ends, even
            // if an assert fails.
            await using var env = new CloudEnv();
            await env.Start();
            var login = new RpcLoginHelper(new RpcCertAPI(client), new RpcCCLoginAPI(client), kit.Logger);
            var user = await login.LoginAsync(LoginType.EmailOrPhone, "ann@x.org", "pw");
            // The login result comes from the env: uid 77 and token tok7 for this account and
            // password.
            Assert.Equal((77L, "tok7"), (user.Uid, user.UToken));
            // The service now holds the user too, so its auto-login query answers uid 77.
            Assert.Equal(77L, (await client.GetUserCommandClient().AutoLoginGetCurrentUserAsync()).Uid);
            // The login also leads to a broker login that the env records as the user name "ann",
            // waited for up to 10 s.
            Assert.True(env.BrokerLogins.TryTake(out var mqttUser, 10000));
            Assert.Equal("ann", mqttUser);

            var devices = await new RpcCloudAPI(client).GetAllDeviceListAsync(user.UToken, false, null);
            Assert.Equal("D7", devices.List.Single().Devid);

            var users = new RpcUserManager(kit.Logger, client, kit.EventAggregator);
            users.AddLoggedUser(user);
            // Logout clears both sides: the manager's CurrentUser and the service's auto-login
            // user, which then comes back null.
            users.Logout();
            Assert.Null(users.CurrentUser);
            Assert.Null(await client.GetUserCommandClient().AutoLoginGetCurrentUserAsync());
        }

        /// <summary>
        /// The service's answers to a session whose port is made and whose link then fails (the
        /// service itself cannot make the port here: that needs the Windows driver).
        /// </summary>
        private class LinkFailingSession : CloudDeviceCommand.CloudDeviceCommandBase
        {
            /// <summary>
            /// Reads the first request, answers Created, CreatSuccess and then the raw state 21002,
            /// and then keeps reading until the client closes its side, so the call stays open
            /// while the client handles those states.
            /// </summary>
            public override async Task AddSingleVsPortChannel(IAsyncStreamReader<AddSingleVsPortChannelRequest> requests, IServerStreamWriter<CommandResult> answers, ServerCallContext context)
            {
                await requests.MoveNext();
                foreach (var state in new[] { (int)AddVsPortChannelState.Created, (int)AddVsPortChannelState.CreatSuccess, 21002 })
                {
                    await answers.WriteAsync(new CommandResult { State = state });
                }
                while (await requests.MoveNext())
                {
                }
            }
        }

        [Fact]
        public async Task AFailedLinkReachesTheSessionsReader()
        {
            var port = TestHost.FreePort();
            // A separate in-process gRPC server on a free loopback port, without TLS, serves only
            // the scripted session.
            var server = new Server { Services = { CloudDeviceCommand.BindService(new LinkFailingSession()) }, Ports = { new ServerPort("127.0.0.1", port, ServerCredentials.Insecure) } };
            server.Start();
            using (var session = Connect(port.ToString()))
            {
                // Only the third part of the result, the reader, is used.
                var (_, _, reader) = await new RpcVsPortCloudManager(session, kit.Logger).AddSerialDeviceChannel("COM62", "D7", 0, RemoteType.SerialDevice);
                // The first item the reader yields must be an Error; WaitAsync bounds the wait to
                // 10 s, so a missing item fails the test instead of hanging it.
                Assert.Equal(SingleChannelRequest.Types.Type.Error, (await reader.ReadAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(10))).Type);
            }
            // The server is killed only after the using block has disposed the session's manager.
            await server.KillAsync();
        }
    }
}
