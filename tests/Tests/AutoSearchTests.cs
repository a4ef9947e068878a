/*
 * Runs LAN device discovery, parameter queries and auto port creation through the client's own
 * UICore classes, against fake UDP devices and a fake LanDeviceCommand gRPC service, all on
 * loopback. Client builds the container and writes the settings, so the probes reach the UdpDevice
 * instances. Each UdpDevice answers datagrams through a reply function. LanPorts stands in for the
 * service's port store. The first test chains its steps in order. Scan fills SearchedDevices. The
 * parameter query fills the socket list. Port creation reads those sockets and the service's
 * answer to QueryVsPortsByMac.
 */
using Autofac;
using Common.Configurations;
using Common.DependencyInjection;
using Common.Models.ATCommands;
using Common.Rpc.Grpc.Command;
using Common.Rpc.Grpc.Device;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Prism.Events;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UICore.Abstractions;
using UICore.AutoSP.Devices;
using UICore.Configurations;
using UICore.NetProtocol;
using UICore.Rpc;
using UICore.ViewModels;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LAN device search and auto-create through the classes the client joins, with devices and a
    /// LanDeviceCommand service in the test on 127.0.0.1, where the "search" setting points.
    /// </summary>
    public class AutoSearchTests
    {
        /// <summary>
        /// Both M0search and M4search in Client send this string to AtPort, and the text device
        /// answers it with its search line.
        /// </summary>
        private const string Keyword = "WWW.DEVICE-VENDOR.EXAMPLE";
        private const int AtPort = 48899; // the AT port AutoSPManager names

        [Fact]
        public async Task DevicesAreFoundQueriedAndGetTheirPortOnce()
        {
            // Both ports come from TestHost.FreePort. remotePort is only a value the device
            // reports and the created port must carry; rpcPort hosts LanPorts.
            int remotePort = TestHost.FreePort(), rpcPort = TestHost.FreePort();
            var binaryReply = new byte[36];
            new byte[] { 127, 0, 0, 1, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x01, 0x41, 0x1F }.CopyTo(binaryReply, 5);
            Encoding.UTF8.GetBytes("Bin1").CopyTo(binaryReply, 19);
            // Port 0 lets the OS pick the port. Client passes bin.Port into the M0Netsearch
            // setting, so only the exact probe bytes FF 01 01 02 get a reply.
            using var bin = new UdpDevice(0, d => d.SequenceEqual(new byte[] { 0xFF, 0x01, 0x01, 0x02 }) ? binaryReply : null);
            // The switch below reads this local at each datagram, so flipping it later changes the
            // device's answers mid-test.
            var refuse = false;
            // Bound to the fixed AtPort, because the code under test sends AT commands to that
            // port. The refusal case sits first so that it wins over the general AT+SOCKA1=
            // success case while refuse is true. Any unmatched text gets ERR=-2.
            using var txt = new UdpDevice(AtPort, d => Encoding.UTF8.GetString(d) switch
            {
                var s when s.StartsWith("AT+SOCKA1=") && refuse => "ERR=-4\r\n\r\n",
                Keyword => "127.0.0.1,0A0B0C0D0E02,Txt2,8899",
                "AT+SOCKA1\r\n" => $"+ok=TCPC,127.0.0.1,{remotePort}\r\n\r\n",
                "AT+WANN\r\n" => "+ok=STATIC,127.0.0.1,255.0.0.0,127.0.0.1\r\n\r\n",
                var s when s.StartsWith("AT+SOCKA1=") || s == "AT+RFCEN=ON\r\n" || s == "AT+Z\r\n" => "+ok\r\n\r\n",
                _ => "ERR=-2\r\n\r\n"
            });
            // LanPorts records every AddVsPortChannel call. That record lets the test count the
            // ports made and answer later QueryVsPortsByMac calls.
            var lan = new LanPorts();
            var server = new Server { Services = { LanDeviceCommand.BindService(lan) }, Ports = { new ServerPort("127.0.0.1", rpcPort, ServerCredentials.Insecure) } };
            server.Start();
            // The host is built only after the server is started. The finally block stops both of
            // them in reverse order.
            var host = Client(rpcPort, bin.Port);
            try
            {
                var auto = host.Resolve<IAutoSPManager>();
                auto.TotalList = new AutoDataSortableBindingList(); // as the view model's Loaded
                // Two keyword probes go to the same device, so the Single calls below also check
                // that the scan lists it once per MAC.
                await auto.ScanDevice();
                var b = auto.SearchedDevices.Single(d => d.MAC == "0A0B0C0D0E01");
                var t = auto.SearchedDevices.Single(d => d.MAC == "0A0B0C0D0E02");
                Assert.Equal(("127.0.0.1", "Bin1", "8001", 1), (b.IP.ToString(), b.Name, b.Ver, b.DeviceFlag));
                // The text device reports DeviceFlag 0 here. After DevParamsQuerySet the assert at
                // 74 sees 1.
                Assert.Equal(("127.0.0.1", "Txt2", "8899", 0, "127.0.0.1"), (t.IP.ToString(), t.Name, t.Ver, t.DeviceFlag, t.LocalIP.ToString()));

                // The view model asks the device for its sockets (its AddIpAddress before that
                // needs Windows' iphlpapi), then lists one row per socket named device-socket.
                Assert.True(await auto.DevParamsQuerySet(t));
                // The device answers AT+SOCKA1 with TCPC and remotePort, so exactly one socket is
                // expected.
                var socket = t.socketInfos.Single();
                Assert.Equal(("SOCKA1", "TCPC", remotePort, 1, 1, false), (socket.SocketName, socket.SocketProtol, socket.SocketRemotePort, t.DeviceFlag, t.NetFlag, t.IsDHCP));
                // SendSocketATCmds looks the device up by t.Id, which the scan made known to the
                // shared singleton manager. The reply's comma-separated fields become the four
                // QueryResults.
                var wann = await host.Resolve<IUdpSocketDeviceManager>().SendSocketATCmds(t.Id, AtPort, TimeSpan.FromSeconds(3), 1, "AT+WANN\r\n");
                Assert.Equal((ATCommandResultType.Query, "WANN", "STATIC|127.0.0.1|255.0.0.0|127.0.0.1"), (wann.Type, wann.CmdName, string.Join("|", wann.QueryResults)));

                // Remark is built from this name, which is why the assert at 89 expects it as a
                // prefix.
                t.Name = "Txt2-SOCKA1";
                // A socket command the device refuses fails the row, and no port is made for it.
                refuse = true;
                var refused = new AutoSpPortViewModel(t, TerminalType.TcpClient, "");
                await auto.CreatSerialPort(new List<AutoSpPortViewModel> { refused });
                Assert.Equal("CreatSP Failed", refused.CreateResult);
                // The refused AT write stops the row before any AddVsPortChannel reaches the
                // service.
                Assert.Empty(lan.Adds);
                refuse = false;
                await auto.CreatSerialPort(new List<AutoSpPortViewModel> { new AutoSpPortViewModel(t, TerminalType.TcpClient, "") });
                var add = Assert.Single(lan.Adds);
                Assert.Equal(("0A0B0C0D0E02", "SOCKA1"), (add.Mac, add.AutoCreatSPFlag));
                Assert.StartsWith("Txt2-SOCKA1-COM", add.Remark);
                // The port's parameters carry the remote port the device reported at its AT+SOCKA1
                // query.
                Assert.Equal(remotePort, add.SocketParams[0].Param.Unpack<TcpServer2VsPortChannelRequest>().BindPort);
                // The write sent to the device repeats the mode, host and port it reported at its
                // query.
                Assert.Contains($"AT+SOCKA1=TCPC,127.0.0.1,{remotePort}\r\n", txt.Received);

                // Told by the service that SOCKA1 has its port, a second run adds nothing.
                await auto.CreatSerialPort(new List<AutoSpPortViewModel> { new AutoSpPortViewModel(t, TerminalType.TcpClient, "") });
                // LanPorts answers QueryVsPortsByMac with the earlier add for this MAC. Its
                // AutoCreatSPFlag is SOCKA1, so the third creation sees that the socket already
                // has a port.
                Assert.Single(lan.Adds);
            }
            finally
            {
                await host.StopAsync();
                await server.ShutdownAsync();
            }
        }

        [Fact]
        public async Task ErrorRepliesAndSilenceSurfaceAsTheCodeGivesThem()
        {
            // A frame starting with 0xFF gets four bytes back: 0xFF, 0x01, the request's byte 2
            // and a status byte. The status byte depends on whether the five bytes from offset 15
            // read admin. Only AT+WANN gets an ERR text, and everything else gets no reply.
            using var dev = new UdpDevice(0, d => d[0] == 0xFF
                ? new byte[] { 0xFF, 0x01, d[2], Encoding.UTF8.GetString(d, 15, 5) == "admin" ? (byte)0x4B : (byte)0x50 }
                : Encoding.UTF8.GetString(d) == "AT+WANN\r\n" ? Encoding.UTF8.GetBytes("ERR=-4\r\n\r\n") : null);
            // Ports 0 are placeholders here: this test never scans and calls the UDP manager
            // directly.
            var host = Client(0, 0);
            try
            {
                var udp = host.Resolve<IUdpSocketDeviceManager>();
                var device = new DiscoveredDevice(IPAddress.Loopback, "0A0B0C0D0E03", "Err3", "", 1, IPAddress.Loopback, TestHost.FreePort(), IPAddress.Parse("255.0.0.0"));
                // Commands are addressed by device.Id, so the device must be registered with the
                // manager first.
                udp.AddNewConnector(device);

                // The ERR text comes back as an ERR result, with the command name taken from the
                // request and the ERR line as its message.
                var err = await udp.SendSocketATCmds(device.Id, dev.Port, TimeSpan.FromSeconds(3), 1, "AT+WANN\r\n");
                Assert.Equal((ATCommandResultType.ERR, "ERR=-4", "WANN"), (err.Type, err.ErrorMessage, err.CmdName));
                // The device stays silent for AT+SOCKA1, so after the 300 ms timeout the call
                // returns null instead of throwing.
                Assert.Null(await udp.SendSocketATCmds(device.Id, dev.Port, TimeSpan.FromMilliseconds(300), 2, "AT+SOCKA1\r\n"));

                // A basic-parameters write (sendFlag 1): the bare 22-byte frame of sendFlag 0 is
                // built by a method whose catch names WPF's MessageBox, so it cannot run here.
                var wrong = await udp.SendSocketNetCmds(device.Id, dev.Port, TimeSpan.FromSeconds(3), 1, device.MAC, NetCmdSetBasicType.SetBasicParams, "admin", "guest", 1, new byte[67]);
                // With passwords admin and guest the device returns the non-admin status byte,
                // which surfaces as Password Error.
                Assert.Equal((NetCommandResultType.ERR, "Password Error"), (wrong.Type, wrong.ErrorMessage));
                var ok = await udp.SendSocketNetCmds(device.Id, dev.Port, TimeSpan.FromSeconds(3), 1, device.MAC, NetCmdSetBasicType.SetBasicParams, "admin", "admin", 1, new byte[67]);
                Assert.Equal(NetCommandResultType.OK, ok.Type);
                udp.Clear();
            }
            finally
            {
                await host.StopAsync();
            }
        }

        [Fact]
        public async Task ASettingsReplyGivesTheRemoteAndLocalPortsByName()
        {
            // The 130-byte reply: basic block, then the port block at 67 with the remote port at
            // 12-13, the local port at 14-15 (little-endian) and the remote host from 16.
            var settings = new byte[130];
            (settings[67 + 12], settings[67 + 13], settings[67 + 14], settings[67 + 15]) = (0x01, 0x02, 0x22, 0x11);
            Encoding.ASCII.GetBytes("127.0.0.1").CopyTo(settings, 67 + 16);
            // The lambda returns the same array object each time, so the edit at 154 changes every
            // later reply.
            using var dev = new UdpDevice(0, d => settings);
            var host = Client(0, 0);
            try
            {
                var udp = host.Resolve<IUdpSocketDeviceManager>();
                // The device is registered by hand, as in the error test, because no scan runs
                // here.
                var device = new DiscoveredDevice(IPAddress.Loopback, "0A0B0C0D0E04", "Net4", "", 1, IPAddress.Loopback, TestHost.FreePort(), IPAddress.Parse("255.0.0.0"));
                udp.AddNewConnector(device);
                // sendFlag 2: the bare frame of sendFlag 0 cannot be built here (see above).
                var reply = await udp.SendSocketNetCmds(device.Id, dev.Port, TimeSpan.FromSeconds(3), 1, device.MAC, NetCmdSetBasicType.SetPortsParams, "admin", "admin", 2, new byte[63]);
                Assert.Equal((NetCommandResultType.Query, 513, 0x1122, "127.0.0.1"), (reply.Type, reply.PortParams.RemotePort, reply.PortParams.LocalPort, reply.PortParams.RemoteIP.ToString()));
                // A remote host given by name is no address; the ports are still read.
                Encoding.ASCII.GetBytes("dev.lan\0\0").CopyTo(settings, 67 + 16);
                reply = await udp.SendSocketNetCmds(device.Id, dev.Port, TimeSpan.FromSeconds(3), 1, device.MAC, NetCmdSetBasicType.SetPortsParams, "admin", "admin", 2, new byte[63]);
                // The ports still parse as before, while RemoteIP becomes null for a host name.
                Assert.Equal((513, 0x1122, (IPAddress)null), (reply.PortParams.RemotePort, reply.PortParams.LocalPort, reply.PortParams.RemoteIP));
                udp.Clear();
            }
            finally
            {
                await host.StopAsync();
            }
        }

        /// <summary>
        /// The client container's RegisterPubSubEvent, RegisterGrpc, RegisterBroadcast,
        /// RegisterUdpSocketManager and RegisterAutoSPManager (the classes are internal to UICore,
        /// so they are named), with the "rpcport" and "search" settings on 127.0.0.1.
        /// </summary>
        private static AutofacContainerHost Client(int rpcPort, int binaryProbePort)
        {
            // throwOnError is true, so a type name that no longer exists fails at registration
            // time, not with a null type.
            System.Type T(string name) => typeof(IAutoSPManager).Assembly.GetType("UICore.AutoSP." + name, true);
            // RegisterDefault supplies ConfigHelper and the other shared services that the
            // registrations below build on.
            var host = new AutofacContainerHost().RegisterDefault();
            host.Register(b =>
            {
                // Every registration is SingleInstance, so the managers the test resolves are the
                // same objects the others receive.
                b.RegisterType<EventAggregator>().As<IEventAggregator>().SingleInstance();
                b.RegisterType<RpcClientManager>().SingleInstance();
                b.RegisterType(T("BroadcastManager")).As<IBroadcastManager>().SingleInstance();
                b.RegisterType(T("UdpSocketDeviceManager")).As<IUdpSocketDeviceManager>().SingleInstance();
                b.RegisterType(T("AutoSPManager")).As<IAutoSPManager>().SingleInstance();
            });
            // Settings are written after Build through the resolved ConfigHelper. Each Set goes to
            // its own temp JSON file (see TestHost.Set).
            host.Build();
            // WIFIsearch "" sends no WiFi probe.
            host.Resolve<ConfigHelper>().Set("rpcport", new RpcPortConfig { Host = "127.0.0.1", Port = rpcPort })
                .Set("search", new SearchConfig { BroadcastIP = "127.0.0.1", M0Netsearch = $"FF 01 01 02:{binaryProbePort}", M0search = $"{Keyword}:{AtPort}", M4search = $"{Keyword}:{AtPort}", WIFIsearch = "" });
            return host;
        }

        /// <summary>A device on 127.0.0.1 that records each datagram and answers it with reply's bytes (none for null).</summary>
        private sealed class UdpDevice : IDisposable
        {
            /// <summary>
            /// Bound to loopback only, so the device never receives anything from the real network.
            /// </summary>
            private readonly UdpClient udp;
            /// <summary>
            /// Each datagram is stored as UTF-8 text, even binary ones, so tests can check for the
            /// exact AT string that was sent.
            /// </summary>
            public readonly ConcurrentQueue<string> Received = new();
            /// <summary>
            /// Reads the bound port from the socket, which gives the OS-chosen port when 0 was
            /// passed.
            /// </summary>
            public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

            /// <summary>
            /// Adapts a text reply function. A null string becomes a null byte array, which means
            /// no answer.
            /// </summary>
            public UdpDevice(int port, Func<byte[], string> reply) : this(port, d => reply(d) is string s ? Encoding.UTF8.GetBytes(s) : null) { }

            public UdpDevice(int port, Func<byte[], byte[]> reply)
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
                // The receive loop runs in the background for the device's lifetime and answers
                // each sender at its own endpoint.
                Task.Run(async () =>
                {
                    while (true)
                    {
                        UdpReceiveResult r;
                        // A SocketException skips to the next receive instead of ending the loop.
                        // Disposing the client raises ObjectDisposedException, which is the loop's
                        // only exit.
                        try { r = await udp.ReceiveAsync(); }
                        catch (SocketException) { continue; }
                        catch (ObjectDisposedException) { return; }
                        Received.Enqueue(Encoding.UTF8.GetString(r.Buffer));
                        if (reply(r.Buffer) is byte[] answer) await udp.SendAsync(answer, answer.Length, r.RemoteEndPoint);
                    }
                });
            }

            public void Dispose() => udp.Dispose();
        }

        /// <summary>Records each add; QueryVsPortsByMac answers with the ports added for that MAC.</summary>
        private sealed class LanPorts : LanDeviceCommand.LanDeviceCommandBase
        {
            /// <summary>
            /// Shared by both RPC methods below, so the query answers from what was added during
            /// the test.
            /// </summary>
            public readonly ConcurrentQueue<VsPortChannelRequest> Adds = new();

            public override Task<CommandResult> AddVsPortChannel(VsPortChannelRequest request, ServerCallContext context)
            {
                Adds.Enqueue(request);
                return Task.FromResult(new CommandResult());
            }

            public override Task<CommandResult> QueryVsPortsByMac(QueryVsPortsByMacRequest request, ServerCallContext context)
            {
                var result = new QueryVsPortsByMacRequestResult();
                result.Data.AddRange(Adds.Where(a => a.Mac == request.Mac).Select(a => new VsPortRpcModel { Name = a.VsPortName, Mac = a.Mac, AutoCreatSPFlag = a.AutoCreatSPFlag, Remark = a.Remark }));
                // The query result is packed into CommandResult.Data as an Any, the form the
                // client unpacks.
                return Task.FromResult(new CommandResult { Data = Any.Pack(result) });
            }
        }
    }
}
