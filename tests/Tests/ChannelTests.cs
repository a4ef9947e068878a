/*
 * Drives a port's data path past the virtual port: each test puts a BytesCounterHandler in front
 * of one network handler (TCP client, TCP server or UDP), starts the pair for a port name and
 * talks to it over loopback. Bytes from the port are pushed in through SendFromPort. Bytes going
 * back to the port are read from the monitoring events the kit collects. The far end is a plain
 * TcpListener, TcpClient or UdpClient, and each test ends by stopping its chain.
 */
using Common.Models;
using Common.Rpc.Grpc.Device;
using Common.Rpc.Grpc.Event;
using ServiceCore.DataStoreage;
using ServiceCore.Events;
using ServiceCore.VsPortIO;
using ServiceCore.VsPortIO.Handlers;
using System;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A port's channel past its header (the virtual port needs the Windows driver): the counter
    /// handler, then the network end.
    /// </summary>
    public class ChannelTests
    {
        /// <summary>
        /// xUnit makes a new ChannelTests for each test, so each test gets its own kit, whose
        /// logger, pool, counters and aggregator are shared by all handlers of that test.
        /// </summary>
        private readonly ServiceTestKit kit = new ServiceTestKit();
        private readonly ChannelParams global = new ChannelParams();

        /// <summary>
        /// Builds the chain counter then netHandler and starts it from the head for the given port
        /// name; ThrowIfError turns a start failure recorded in the context into an exception here,
        /// so a broken start fails at setup rather than at a later read. The counter is returned
        /// because it is the head: the tests send into it and call Stop on it.
        /// </summary>
        private async Task<BaseHandler> StartChain(string port, IHandler netHandler)
        {
            var counter = new BytesCounterHandler(kit.Logger, kit.HcPool, kit.Counters, kit.EventAggregator);
            counter.AddNext(netHandler);
            var context = new StartContext(new StartParams(port));
            await counter.Start(context);
            context.ThrowIfError();
            return counter;
        }

        /// <summary>
        /// Takes a pooled context, fills VsPortData with the ASCII bytes of the text and runs it
        /// through the chain with ExecNext, as if the port had produced it.
        /// </summary>
        private async Task SendFromPort(BaseHandler chain, string text)
        {
            var c = kit.HcPool.GetNextContext();
            c.VsPortData = Encoding.ASCII.GetBytes(text);
            await chain.ExecNext(c);
        }

        /// <summary>
        /// What came back up the chain to the port, as the monitoring event shows it.
        /// </summary>
        private string ReceivedByPort(string port) => kit.Next<MonitoringOriginalData>(3, m => m.PortName == port && m.Direction == 1).Bytes.ToStringUtf8();

        [Fact]
        public async Task TcpClientChannelBridgesBothWaysAndCounts()
        {
            // Port 0 lets the OS choose a free port, which the next line reads back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var param = new ChannelParamsModel { RemoteHost = "127.0.0.1", RemotePort = ((IPEndPoint)listener.LocalEndpoint).Port, KeepAlive = KeepAliveType.Disable };
            var chain = await StartChain("COM21", new TcpClientHandler(param, global, kit.Logger, kit.SaeaManager, kit.HcPool, kit.IoStatus, kit.EventAggregator));
            // Whenever the handler connects, the connection waits in the listener's backlog until
            // AcceptTcpClientAsync takes it, so accepting after StartChain has returned works.
            using var remote = await ServiceTestKit.Within(listener.AcceptTcpClientAsync());
            // Waits for the channel's Connected status event so the first send does not go out
            // before the channel reports itself connected.
            kit.Next<IoChannelChangedOriginalData>(1, d => d.NewData.NetStatus == (int)IoChannelStatus.Connected);

            await SendFromPort(chain, "hello");
            var buf = new byte[5];
            // ReadAtLeastAsync keeps reading until all 5 bytes are in, since TCP may deliver them
            // in pieces.
            await ServiceTestKit.Within(remote.GetStream().ReadAtLeastAsync(buf, 5).AsTask());
            Assert.Equal("hello", Encoding.ASCII.GetString(buf));

            await remote.GetStream().WriteAsync(Encoding.ASCII.GetBytes("world!"));
            Assert.Equal("world!", ReceivedByPort("COM21"));
            // The counter pair matches the traffic: 5 for "hello" sent from the port, 6 for
            // "world!" that came back to it.
            Assert.Equal((5L, 6L), kit.Counters.GetCounter("COM21"));

            await chain.Stop();
            listener.Stop();
        }

        [Fact]
        public async Task BaudRateChangeGoesOnlyToItsPortsRemote()
        {
            var remotes = new TcpClient[2];
            var chains = new BaseHandler[2];
            for (var i = 0; i < 2; i++)
            {
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                var param = new ChannelParamsModel { RemoteHost = "127.0.0.1", RemotePort = ((IPEndPoint)listener.LocalEndpoint).Port, KeepAlive = KeepAliveType.Disable };
                // i = 0 and 1 give COM85 and COM86, each with its own listener and remote.
                chains[i] = await StartChain($"COM8{5 + i}", new TcpClientHandler(param, global, kit.Logger, kit.SaeaManager, kit.HcPool, kit.IoStatus, kit.EventAggregator));
                remotes[i] = await ServiceTestKit.Within(listener.AcceptTcpClientAsync());
                // Both channels report on the same aggregator, so the wait filters on the port
                // name to match only this channel's Connected event.
                kit.Next<IoChannelChangedOriginalData>(1, d => d.PortNames.List.Contains($"COM8{5 + i}") && d.NewData.NetStatus == (int)IoChannelStatus.Connected);
                // Stopping the listener only ends accepting; the connection already accepted stays
                // open.
                listener.Stop();
            }

            // Only COM85 is named, so only the first remote should receive bytes; the test waits
            // for at least 8 there without checking their content.
            kit.EventAggregator.GetEvent<SyncBaudRateEvent>().Publish(new SyncBaudRateEventArgs("COM85", 9600, Parity.None, 8, StopBits.One));
            await ServiceTestKit.Within(remotes[0].GetStream().ReadAtLeastAsync(new byte[8], 8).AsTask());
            // An absence can only be checked after waiting, so this delay gives a wrongly routed
            // frame time to reach the second remote before Available is read.
            await Task.Delay(300);
            Assert.Equal(0, remotes[1].Available);

            for (var i = 0; i < 2; i++)
            {
                await chains[i].Stop();
                remotes[i].Dispose();
            }
        }

        [Fact]
        public async Task TcpServerChannelReportsClientsAndBridges()
        {
            // The TCP server handler binds this port on Start, and the test client connects to it.
            var port = TestHost.FreePort();
            var param = new ChannelParamsModel { BindPort = port, KeepAlive = KeepAliveType.Disable };
            var chain = await StartChain("COM22", new TcpServerHandler(param, global, kit.Logger, kit.SaeaManager, kit.HcPool, kit.IoStatus));

            using var client = new TcpClient();
            await client.ConnectAsync(IPAddress.Loopback, port);
            // Connecting one client raises a ConnectedClientCount change whose new count is 1.
            Assert.Equal(1, kit.Next<IoChannelChangedOriginalData>(1, d => d.Type == (int)IoChannelChangedOriginalDataType.ConnectedClientCount).NewData.ConnectedClientCount);

            await client.GetStream().WriteAsync(Encoding.ASCII.GetBytes("up"));
            Assert.Equal("up", ReceivedByPort("COM22"));

            // Data from the port goes out to the connected client.
            await SendFromPort(chain, "down");
            var buf = new byte[4];
            await ServiceTestKit.Within(client.GetStream().ReadAtLeastAsync(buf, 4).AsTask());
            Assert.Equal("down", Encoding.ASCII.GetString(buf));

            await chain.Stop();
        }

        [Fact]
        public async Task UdpChannelSendsToRemoteAndKeepsReceivingOnBindPort()
        {
            // The remote binds loopback port 0; the port it gets becomes the handler's RemotePort,
            // while BindPort is where the handler receives.
            using var remote = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            var bindPort = TestHost.FreePort();
            var param = new ChannelParamsModel { BindPort = bindPort, RemoteHost = "127.0.0.1", RemotePort = ((IPEndPoint)remote.Client.LocalEndPoint).Port };
            var chain = await StartChain("COM23", new UdpServerHandler(param, kit.Logger, kit.SaeaManager, kit.HcPool, kit.IoStatus));

            await SendFromPort(chain, "ping");
            var got = await ServiceTestKit.Within(remote.ReceiveAsync());
            Assert.Equal("ping", Encoding.ASCII.GetString(got.Buffer));

            // An empty datagram fails the receive, as a connection reset does on Windows; the port
            // keeps receiving.
            await remote.SendAsync(Array.Empty<byte>(), new IPEndPoint(IPAddress.Loopback, bindPort));
            await remote.SendAsync(Encoding.ASCII.GetBytes("pong"), new IPEndPoint(IPAddress.Loopback, bindPort));
            // Seeing "pong" here, after the empty datagram, is what shows the receive went on.
            Assert.Equal("pong", ReceivedByPort("COM23"));

            await chain.Stop();
        }
    }
}
