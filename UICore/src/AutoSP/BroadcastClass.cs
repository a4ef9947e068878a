/*
 * Runs one UDP discovery pass from a single local IPv4 address. The constructor binds a
 * broadcast-enabled socket to bindAddress:bindPort and at once starts two pool tasks on it.
 * BroadcastMessage sends the search probe once, while Receive polls the same socket every 100 ms,
 * turns each reply into a DiscoveredDevice and awaits the callback before reading the next one.
 * Receive ends only when the shared token is cancelled, so Stop, which awaits both tasks before
 * closing the socket, cannot finish before cancellation.
 */
using Common.Abstractions;
using Common.Utils;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UICore.AutoSP.Devices;

namespace UICore.AutoSP
{
    internal class BroadcastClass
    {
        private Socket socket;
        private Task SendTask;
        private Task ReceiveTask;
        private readonly int bindPort;
        private readonly string adapterName;
        private readonly IPAddress bindAddress;
        private readonly IPAddress subMask;
        /// <summary>
        /// Probe spec in the form "payload:port"; see BroadcastMessage.
        /// </summary>
        private readonly string searchPro;
        /// <summary>
        /// Copied unchanged into every DiscoveredDevice this instance reports.
        /// </summary>
        private readonly int deviceType;

        private readonly CancellationToken token;
        /// <summary>
        /// Awaited once per parsed reply inside the receive loop, so a slow callback delays reading
        /// later replies.
        /// </summary>
        private readonly Func<DiscoveredDevice, Task> func;
        private readonly ISimpleLogger logger;

        private readonly Encoding encoding = null;

        /// <summary>
        /// Destination of the probe: either the limited broadcast address or a directed one chosen
        /// by the caller.
        /// </summary>
        private readonly IPAddress broadcastIP;

        public BroadcastClass(string adapterName, IPAddress bindAddress, int bindPort, IPAddress subMask, string searchPro,
            int deviceType, CancellationToken token, Func<DiscoveredDevice, Task> func, ISimpleLogger logger, IPAddress broadcastIP, Encoding encoding = null)
        {
            this.broadcastIP = broadcastIP;
            this.searchPro = searchPro;
            this.deviceType = deviceType;
            this.bindAddress = bindAddress;
            this.subMask = subMask;
            this.bindPort = bindPort;
            this.token = token;
            this.func = func ?? throw new ArgumentNullException(nameof(func));
            this.logger = logger;
            this.adapterName = adapterName;


            // The socket is bound before either task starts because both use it; a failing Bind
            // throws out of the constructor before any task runs.
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            IPEndPoint ipep = new IPEndPoint(bindAddress, bindPort);
            socket.Bind(ipep);
            // The chosen encoding decodes replies and encodes a text probe; UTF-8 when none is
            // given.
            if (encoding is null)
            {
                this.encoding = Encoding.UTF8;
            }
            else
            {
                this.encoding = encoding;
            }

            logger.Debug(string.Format("start broadcast[{0}] {1} {2}", adapterName, bindAddress, bindPort), "DefaultDebug");
            ReceiveTask = Task.Run(Receive);
            SendTask = Task.Run(BroadcastMessage);
        }

        /// <summary>
        /// Waits for the one-shot send and for the receive loop, which returns only after
        /// cancellation, and closes the socket only then so neither task still uses it. Call it
        /// once: afterwards the socket and task fields are null.
        /// </summary>
        public async Task Stop()
        {
            await SendTask;
            await ReceiveTask;

            socket.Close();

            SendTask.Dispose();
            ReceiveTask.Dispose();

            SendTask = null;
            ReceiveTask = null;

            socket.Dispose();
            socket = null;
        }

        private async Task Receive()
        {
            // One buffer sized to the socket's receive buffer is reused for every datagram; each
            // branch copies what it needs out of it before the next receive.
            var buffer = new byte[socket.ReceiveBufferSize];

            while (true)
            {
                // Cancellation is seen only at the top of a pass, so up to one 100 ms sleep plus
                // one callback await can pass before the loop ends.
                if (token.IsCancellationRequested)
                {
                    break;
                }

                // Polling Available keeps ReceiveFrom from blocking, so the token is still checked
                // when nothing arrives.
                if (socket.Available > 0)
                {
                    EndPoint remote;
                    remote = new IPEndPoint(IPAddress.Any, 0);

                    int numberOfBytesReceived = socket.ReceiveFrom(buffer, ref remote);
                    string data = encoding.GetString(buffer, 0, numberOfBytesReceived);
                    logger.Debug(string.Format("recv broadcast[{0}] {1} {2}{3}", adapterName, numberOfBytesReceived, data, Environment.NewLine) + 
                        ByteArrayUtil.ToHexStr(buffer, 0, numberOfBytesReceived), "DefaultDebug");
                    byte[] bytIP = new byte[4];
                    byte[] bytMac = new byte[6];
                    byte[] bytPort = new byte[2];
                    byte[] bytArr = new byte[16];

                    string str_mac = "";
                    string str_name = "";

                    string strIP, strMac;
                    IPAddress ip;
                    // Fixed 36-byte binary reply: IP at bytes 5–8, MAC at 9–14, port at 15–16
                    // little-endian, name at 19–34. Port bytes 0x50 0x1F give 80 + 31 × 256 =
                    // 8016.
                    if (numberOfBytesReceived == 36)
                    {
                        Array.Copy(buffer, 5, bytIP, 0, 4);
                        strIP = string.Format("{0}.{1}.{2}.{3}", bytIP[0].ToString(),
                            bytIP[1].ToString(), bytIP[2].ToString(), bytIP[3].ToString());

                        Array.Copy(buffer, 9, bytMac, 0, 6);
                        strMac = ByteArrayUtil.ToHexStr(bytMac, 0, bytMac.Length);

                        Array.Copy(buffer, 15, bytPort, 0, 2);
                        str_mac = (bytPort[0] + bytPort[1] * 256).ToString();

                        Array.Copy(buffer, 19, bytArr, 0, 16);
                        // The name field is null-padded; removing the NULs leaves only the text.
                        str_name = encoding.GetString(bytArr, 0, 16).Replace("\0", "");
                    }
                    else
                    {
                        // Otherwise the reply is comma text; empty entries are dropped, so "a,,b"
                        // counts as two fields.
                        string[] Str_msg = data.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if(Str_msg.Length == 4)
                        {
                            strIP = Str_msg[0];//ip
                            // With four fields the MAC and name may come in either order: if field
                            // 1 passes TextUtil.TryWashingMacString its washed form is the MAC and
                            // field 2 the name, otherwise field 1 is the name and field 2 is taken
                            // as the MAC as received. Field 3 always goes to str_mac.
                            if(TextUtil.TryWashingMacString(Str_msg[1], out string m))
                            {
                                strMac = m;//mac
                                str_name = Str_msg[2];
                            }
                            else
                            {
                                str_name = Str_msg[1];
                                strMac = Str_msg[2];//mac
                            }
                            str_mac = Str_msg[3];
                        }
                        else if (Str_msg.Length == 2)
                        {
                            // Two fields carry only IP and MAC; name and str_mac stay empty.
                            strIP = Str_msg[0];//ip
                            strMac = Str_msg[1];//mac
                        }
                        else
                        {
                            // Any other field count is dropped without a callback, and continue
                            // also skips the sleep, so the next pass goes straight to the token
                            // check.
                            continue;
                        }

                    }
                    // The TryParse result is ignored: an unparseable IP leaves ip null and the
                    // device is still reported.
                    IPAddress.TryParse(strIP, out ip);
                    await func(new DiscoveredDevice(ip, strMac, str_name, str_mac, deviceType,
                        bindAddress, bindPort, subMask));
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Sends the probe exactly once. searchPro is split on ':' and only a result of exactly two
        /// parts sends anything; other counts send and log nothing. A bad port number or a send
        /// error is caught and logged, and Receive keeps running regardless.
        /// </summary>
        private void BroadcastMessage()
        {
            try
            {
                string[] split = searchPro.Split(':');
                if (split.Length == 2)
                {
                    IPEndPoint ipep = new IPEndPoint(broadcastIP, int.Parse(split[1]));
                    // A first part that CommanMethod.IsHexadecimal accepts is sent as the bytes
                    // HexStrTobyte returns; any other text is sent through the instance encoding.
                    if (CommanMethod.IsHexadecimal(split[0]) == true)
                    {
                        socket.SendTo(CommanMethod.HexStrTobyte(split[0]), ipep);
                    }
                    else
                    {
                        byte[] bytes = encoding.GetBytes(split[0]);
                        socket.SendTo(bytes, ipep);
                    }
                    logger.Debug(string.Format("send broadcast[{0}] {1}", adapterName, ipep), "DefaultDebug");
                }
            }
            catch (Exception e)
            {
                logger.Error("send broadcast error", e, "DefaultError");
            }
        }
    }
}
