/*
 * Keeps one Connector per discovered device, keyed by device Id, and runs request/reply exchanges
 * over them. SendWaitRecv is the core: it sends a frame through the device's Connector, attaches a
 * one-shot handler that completes on the first reply that is not an echo, and retries on timeout.
 * SendSocketATCmds sends AT text and parses the reply into an ATCommandResult, while
 * SendSocketNetCmds builds a binary frame closed by an LRC byte and parses the hex text of the
 * reply into a NetCmdResult. AddNewConnector must run for an Id before any send to it, or the send
 * fails with KeyNotFoundException.
 */
using Common.Abstractions;
using Common.Utils;
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UICore.Abstractions;
using UICore.AutoSP.Devices;
using Common.Models.ATCommands;
using UICore.NetProtocol;

namespace UICore.AutoSP
{
    internal class UdpSocketDeviceManager : IUdpSocketDeviceManager
    {
        private const string LOG_GROUP = "DeviceAutoSP_UDP";

        private readonly ISimpleLogger logger;

        private const string CRLF = "\r\n";

        private const string RETURN_SPLITER = "\r\n\r\n";

        /// <summary>
        /// Characters that end the command name in ParseATResult.
        /// </summary>
        private static readonly char[] CMD_NAME_END = { '=', '?', '\r', '\n' };

        private const int Start = 4;

        /// <summary>
        /// Connectors are disposed when removed through DeleteConnector, AddNewConnector or Clear.
        /// </summary>
        private ConcurrentDictionary<string, Connector> connectors =
                new ConcurrentDictionary<string, Connector>();

        /// <summary>
        /// This rented buffer is held for the lifetime of the manager.
        /// </summary>
        private byte[] sendBuf = ArrayPool<byte>.Shared.Rent(1024);

        /// <summary>
        /// Initializes a new instance of the <see cref="UdpSocketDeviceManager"/> class.
        /// </summary>
        /// <param name="simpleLogger"></param>
        public UdpSocketDeviceManager(ISimpleLogger simpleLogger)
        {
            logger = simpleLogger ?? throw new ArgumentNullException(nameof(simpleLogger));
        }

        /// <summary>
        /// The remote target is remoteIP when given, else the device IP; the local bind address
        /// prefers LocalTempIp over LocalIP. Any connector already stored for the Id is disposed
        /// first, so its socket is closed before the new one binds.
        /// </summary>
        public void AddNewConnector(DiscoveredDevice device, IPAddress remoteIP = null)
        {
            IPAddress remoteip = remoteIP is null ? device.IP : remoteIP;
            DeleteConnector(device);
            IPAddress bindIP = device.LocalIP;
            if (device.LocalTempIp != null)
            {
                bindIP = device.LocalTempIp;
            }
            // The add value is constructed before AddOrUpdate runs, so a new Connector with a
            // bound socket is created on every call.
            _ = connectors.AddOrUpdate(device.Id,
                new Connector(logger, remoteip, bindIP, device.LocalPort),
                (k, v) =>
                {
                    return new Connector(logger, remoteip, bindIP, device.LocalPort);
                });
        }

        /// <summary>
        /// Disposes every connector and then empties the map.
        /// </summary>
        public void Clear()
        {
            foreach (KeyValuePair<string, Connector> item in connectors)
            {
                ((IDisposable)item.Value)?.Dispose();
            }
            connectors.Clear();
        }

        public void DeleteConnector(DiscoveredDevice device)
        {
            if (connectors.TryRemove(device.Id, out Connector tempConnector))
            {
                ((IDisposable)tempConnector)?.Dispose();
            }
        }

        /// <summary>
        /// Sends without attaching a reply handler; an unknown Id throws KeyNotFoundException.
        /// </summary>
        public void SendSingle(byte[] buf, int bufIndex, int bufLength, string devId, int devport)
        {
            if (connectors.TryGetValue(devId, out Connector connector))
            {
                logger.Verbose($"UDP:SendCore [{ByteArrayUtil.ToHexStr(buf, bufIndex, bufLength)}]", "DefaultVerbose");
                connector.Send(buf, bufIndex, bufLength, devport);
            }
            else
            {
                throw new KeyNotFoundException(devId);
            }
        }

        /// <summary>
        /// <para>发送AT命令</para>
        /// </summary>
        /// <param name="devid"></param>
        /// <param name="devport"></param>
        /// <param name="timeout"></param>
        /// <param name="repeatTimes"></param>
        /// <param name="cmd"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public async Task<ATCommandResult> SendSocketATCmds(string devid, int devport, TimeSpan timeout,
            uint repeatTimes, string cmd, Encoding encoding = null)
        {
            // Returns the parsed result or null: null when parsing fails, and also when every
            // attempt times out or any other exception occurs, which is logged.
            ATCommandResult result = null;
            try
            {
                int iLength = (encoding ?? Encoding.UTF8).GetByteCount(cmd);
                // Pooled memory can be longer than iLength; only the first iLength bytes are sent.
                IMemoryOwner<byte> buf = MemoryPool<byte>.Shared.Rent(iLength);
                (encoding ?? Encoding.UTF8).GetBytes(cmd).CopyTo(buf.Memory);

                byte[] recv = await SendWaitRecv(buf.Memory.ToArray(), 0, iLength,
                    devid, devport, timeout, repeatTimes).ConfigureAwait(false);

                // The reply is decoded with the same encoding used for the command.
                string str_recv = (encoding ?? Encoding.UTF8).GetString(recv);
                if (TryParseATResult(cmd, str_recv, ATCommandResultType.All, out result, out var exception))
                {
                    return result;
                }
                return null;
            }
            catch (Exception error)
            {
                logger.Error("SendSocketATCmds:", error, "DefaultError");
                return result;
            }
        }

        public async Task<NetCmdResult> SendSocketNetCmds(string devid, int devport, TimeSpan timeout,
            uint repeatTimes, string mac, byte cmd, string usrname, string pwd,
            int sendFlag, byte[] buf, Encoding encoding = null)
        {
            try
            {
                byte[] cmds;
                // sendFlag 0 builds the 22-byte frame; 1 appends 67 bytes from buf; any other
                // value appends 63.
                if (sendFlag == 0)
                {
                    cmds = sendNetFormat(mac, cmd, usrname, pwd);
                }
                else if (sendFlag == 1)
                {
                    cmds = sendNetFormat(mac, cmd, usrname, pwd, buf, 67);
                }
                else
                {
                    cmds = sendNetFormat(mac, cmd, usrname, pwd, buf, 63);
                }

                byte[] recv = await SendWaitRecv(cmds, 0, cmds.Length,
                    devid, devport, timeout, repeatTimes).ConfigureAwait(false);

                // ByteToHexStr ends with a space; without it the status byte ends the text.
                string str_recv = CommanMethod.ByteToHexStr(recv).TrimEnd();
                // A parse failure rethrows its exception, which the catch below logs before
                // returning null.
                if (TryParseNetResult(str_recv, NetCommandResultType.All, out var result, out var exception))
                {
                    return result;
                }
                throw exception;
            }
            catch (Exception error)
            {
                logger.Error("SendSocketNetCmds:", error, "DefaultError");
                return null;
            }
        }

        /// <summary>
        /// 验证数据有效性
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool TryParseNetResult(string result, NetCommandResultType netCommandResultType, out NetCmdResult netCmdResult, out Exception exception)
        {
            try
            {
                netCmdResult = ParseNetResult(result, netCommandResultType);
                exception = null;
                return true;
            }
            catch (Exception ex)
            {
                netCmdResult = null;
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// 验证数据有效性
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private NetCmdResult ParseNetResult(string result, NetCommandResultType expectType)
        {
            byte[] res = CommanMethod.HexStrTobyte(result);
            int i = res.Length;
            NetCmdResult cmdresult;
            switch (i)
            {
                // Four-byte status reply; the status is read from the end of the trimmed hex text.
                case 4:
                    {
                        if (result.AsSpan().EndsWith("50".AsSpan()))
                        {
                            cmdresult = new NetCmdResult(NetCommandResultType.ERR, "Password Error", null, null, result);
                        }
                        else if (result.AsSpan().EndsWith("4B".AsSpan()))
                        {
                            cmdresult = new NetCmdResult(NetCommandResultType.OK, null, null, null, result);
                        }
                        else
                        {
                            cmdresult = new NetCmdResult(NetCommandResultType.Raw, null, null, null, result);
                        }
                    }
                    break;
                // 130-byte query reply: a 67-byte head followed by the 63-byte port block.
                case 130:
                    {
                        // Byte 3 is padded to eight binary digits and the first is kept, i.e. its
                        // top bit: 0x80 gives "10000000", so "1".
                        string strMode = Convert.ToString(res[3], 2).PadLeft(8, '0').Substring(0, 1);//1固定2DHCP
                        bool msb = true;
                        string strIP = CommanMethod.byteArryToIP(res.AsSpan().Slice(9, 4).ToArray(), msb);
                        string strMask = CommanMethod.byteArryToIP(res.AsSpan().Slice(13, 4).ToArray(), msb);
                        // With no padding the first binary digit is "1" for any nonzero byte and
                        // "0" only for zero: 0x02 gives "10", so "1".
                        string strEnableDHCP = Convert.ToString(res[52], 2).Substring(0, 1);
                        // The port block is the final 63 bytes, starting at offset 67. Inside it
                        // the remote port sits at 12–13 and the local port at 14–15, both
                        // little-endian, the remote host takes 30 bytes from 16 (null when it is
                        // a name or empty rather than an address), and the timeout is at 51.
                        byte[] destinationArray2 = res.AsSpan().Slice(67, 63).ToArray();
                        int remotePort = destinationArray2[12] + destinationArray2[13] * 256;
                        int localPort = destinationArray2[14] + destinationArray2[15] * 256;
                        string str_ip = CommanMethod.ConvertHexToString(CommanMethod.ByteToHexStr(destinationArray2.AsSpan().Slice(16, 30).ToArray()), null).Replace("\0", "");
                        int timeout = destinationArray2[51];
                        cmdresult = new NetCmdResult(NetCommandResultType.Query, null,
                            new BaseParams(strMode, strIP, strMask, strEnableDHCP),
                            new PortParams(localPort, remotePort, IPAddress.TryParse(str_ip, out var remoteIP) ? remoteIP : null, timeout), result);
                    }
                    break;
                // Any other length is returned as Raw with the hex text.
                default:
                    {
                        cmdresult = new NetCmdResult(NetCommandResultType.Raw, null, null, null, result);
                    }
                    break;
            }
            return cmdresult;
        }

        /// <summary>
        /// True when the reply begins with every byte of the sent frame, so a copy of the request
        /// coming back is not taken as the answer.
        /// </summary>
        private bool echo(byte[] result, byte[] cmd)
        {
            return result.AsSpan().StartsWith(cmd.AsSpan());
        }

        /// <summary>
        /// 验证数据有效性
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private bool TryParseATResult(string cmd, string result, ATCommandResultType aTCommandResultType, out ATCommandResult aTCommandResult, out Exception exception)
        {
            try
            {
                aTCommandResult = ParseATResult(cmd, result, aTCommandResultType);
                exception = null;
                return true;
            }
            catch (Exception ex)
            {
                aTCommandResult = null;
                exception = ex;
                return false;
            }
        }

        /// <summary>
        /// cmdName is the text from index 3 up to the first '=', '?', CR or LF, or to the end:
        /// "AT+WANN?" gives "WANN". A command shorter than three characters throws
        /// ArgumentOutOfRangeException, which TryParseATResult turns into false.
        /// </summary>
        private ATCommandResult ParseATResult(string cmd, string result, ATCommandResultType expectType)
        {
            if (string.IsNullOrEmpty(cmd))
            {
                throw new ArgumentNullException("cmd");
            }

            int index = cmd.IndexOfAny(CMD_NAME_END);
            index = index == -1 ? cmd.Length : index;
            string cmdName = new string(cmd.AsSpan(3, index - 3).ToArray());


            if (string.IsNullOrEmpty(result))
            {
                throw new ArgumentNullException("result", "Invalid AT cmd result！No result.");
            }

            // Trim removes any run of CR and LF characters at either end.
            var cleared = result.AsSpan().Trim(CRLF.AsSpan());
            // "+ok=" is tested before "+ok" because the shorter prefix also matches query replies;
            // both tests ignore case.
            if (cleared.StartsWith("+ok=".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                var str = cleared.Slice(4);
                var messageList = new List<string>();
                int start = 0;
                // Splits on commas, keeping empty fields: "+ok=a,,b" gives "a", "" and "b". start
                // stays 0, so each slice runs up to the next comma.
                while (true)
                {
                    int indexSplit = str.IndexOf(',');
                    if (indexSplit < 0) break;
                    messageList.Add(str.Slice(start, start + indexSplit).ToString());
                    str = str.Slice(start + indexSplit + 1);
                }
                messageList.Add(str.ToString());
                return new ATCommandResult(ATCommandResultType.Query, null, cmdName, messageList?.ToArray(), result);
            }
            else if (cleared.StartsWith("+ok".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                return new ATCommandResult(ATCommandResultType.OK, null, cmdName, null, result);
            }
            else if (cleared.StartsWith("ERR".AsSpan(), StringComparison.OrdinalIgnoreCase))
            {
                return new ATCommandResult(ATCommandResultType.ERR, cleared.ToString(), cmdName, null, result);
            }
            else
            {
                return new ATCommandResult(ATCommandResultType.Raw, cleared.ToString(), cmdName, null, result);
            }
        }

        /// <summary>
        /// Builds the 22-byte frame: 0xFF, 0x13 (19, the bytes after the first three), the command,
        /// MAC at 3–8, username at 9–14, password at 15–20 and the LRC at 21. The loops do not
        /// truncate, so a username longer than six bytes runs into the password field.
        /// </summary>
        private byte[] sendNetFormat(string DevMac, byte CMD, string username, string pwd)
        {
            try
            {
                byte[] bytRevBuf = new byte[22];
                bytRevBuf[0] = 0xff;
                bytRevBuf[1] = 0x13;
                bytRevBuf[2] = CMD;

                byte[] bytMac = CommanMethod.HexStrTobyte(DevMac);
                byte[] bytUsername = Encoding.Default.GetBytes(username);
                byte[] bytPwd = Encoding.Default.GetBytes(pwd);

                for (int i = 0; i < bytMac.Length; i++) bytRevBuf[i + 3] = bytMac[i]; //MAC 3 - 8 6 BYTE

                for (int i = 0; i < bytUsername.Length; i++) bytRevBuf[i + 9] = bytUsername[i]; //username 9-14 6 byte

                for (int i = 0; i < bytPwd.Length; i++) bytRevBuf[i + 15] = bytPwd[i];    //pwd 15 -20 6byte

                // Byte 21 is zeroed first so the LRC is computed with a zero placeholder in its
                // own slot.
                bytRevBuf[21] = 0x00;//固定备用 length 22 byte

                byte bytLRC = CommanMethod.LRC(bytRevBuf);
                bytRevBuf[21] = bytLRC;

                return bytRevBuf;
            }
            catch (System.Exception ex)
            {
                // Shows the message in a window and then rethrows, so the caller still sees the
                // failure.
                System.Windows.MessageBox.Show(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Same layout with length payload bytes from buf inserted at 21 and the LRC moved to 21 +
        /// length; for 67 the frame is 89 bytes and byte 1 is 86.
        /// </summary>
        private byte[] sendNetFormat(string DevMac, byte CMD, string username, string pwd, byte[] buf, int length)
        {
            try
            {
                byte[] bytRevBuf = new byte[22 + length];
                bytRevBuf[0] = 0xff;
                bytRevBuf[1] = (byte)(19 + length);
                bytRevBuf[2] = CMD;

                byte[] bytMac = CommanMethod.HexStrTobyte(DevMac);
                byte[] bytUsername = Encoding.Default.GetBytes(username);
                byte[] bytPwd = Encoding.Default.GetBytes(pwd);

                for (int i = 0; i < bytMac.Length; i++) bytRevBuf[i + 3] = bytMac[i]; //MAC 3 - 8 6 BYTE

                for (int i = 0; i < bytUsername.Length; i++) bytRevBuf[i + 9] = bytUsername[i]; //username 9-14 6 byte

                for (int i = 0; i < bytPwd.Length; i++) bytRevBuf[i + 15] = bytPwd[i];    //pwd 15 -20 6byte

                // buf must hold at least length bytes, or Array.Copy throws; the error is logged
                // and rethrown.
                Array.Copy(buf, 0, bytRevBuf, 21, length);
                bytRevBuf[21 + length] = 0x00;//固定备用 length 22 byte

                byte bytLRC = CommanMethod.LRC(bytRevBuf);
                bytRevBuf[21 + length] = bytLRC;

                return bytRevBuf;
            }
            catch (System.Exception ex)
            {
                logger.Error("sendNetFormat:", ex, "DefaultError");
                throw;
            }
        }

        /// <summary>
        /// Each pass is one attempt with a fresh TaskCompletionSource. repeatTimes 3 allows up to
        /// three sends, while 0 or 1 allows one; a zero timeout waits for a reply with no limit.
        /// </summary>
        public async Task<byte[]> SendWaitRecv(byte[] buf, int bufIndex, int bufLength,
            string devId, int devport, TimeSpan timeout, uint repeatTimes)
        {
            int times = 0;
            while (true)
            {
                times++;
                try
                {
                    TaskCompletionSource<byte[]> waitTCS = new TaskCompletionSource<byte[]>();
                    if (!timeout.Equals(TimeSpan.Zero))
                    {
                        // The timer cancels only this attempt's wait; a reply arriving after that
                        // fails TrySetResult and is ignored.
                        CancellationTokenSource timeoutCTS = new CancellationTokenSource(timeout);
                        timeoutCTS.Token.Register(tcs => ((TaskCompletionSource<byte[]>)tcs).TrySetCanceled(), waitTCS);
                    }
                    SendCore(buf, bufIndex, bufLength, devId, devport, waitTCS);
                    byte[] res = await waitTCS.Task.ConfigureAwait(false);
                    return res;
                }
                catch (TaskCanceledException e)
                {
                    logger.Error($"SendWaitRecv {devId} timeout {times}/{repeatTimes}! [{ByteArrayUtil.ToHexStr(buf, bufIndex, bufLength)}]", e, LOG_GROUP);
                    if (repeatTimes > 0 && times < repeatTimes) continue;
                    // After the last timeout the cancellation becomes an ArgumentException
                    // carrying its message.
                    throw new ArgumentException(e.Message);
                }
                catch (Exception ex)
                {
                    logger.Error($"SendWaitRecv {devId} failed! {ByteArrayUtil.ToHexStr(buf, bufIndex, bufLength)}", ex, LOG_GROUP);
                    // Any other failure, such as an unknown Id, is not retried.
                    throw new ArgumentException(ex.Message);
                }
            }
        }

        /// <summary>
        /// An unknown Id throws before anything is sent; the handler is attached before Send so a
        /// fast reply cannot be missed.
        /// </summary>
        private Task SendCore(byte[] buf, int bufIndex, int bufLength, string devId, int devport,
            TaskCompletionSource<byte[]> waitTCS = null)
        {
            if (connectors.TryGetValue(devId, out Connector connector))
            {
                if (waitTCS != null)
                {
                    // Removing the handler before adding it cannot stop handlers from earlier
                    // calls from staying attached. Each local function is a new delegate, so -=
                    // does not match them; each handler is detached once its wait completes.
                    connector.OnReceived -= recvCallback;
                    connector.OnReceived += recvCallback;
                    _ = waitTCS.Task.ContinueWith(t => { connector.OnReceived -= recvCallback; }, TaskScheduler.Default);
                }
                logger.Verbose($"UDP:SendCore [{ByteArrayUtil.ToHexStr(buf, bufIndex, bufLength)}]", "DefaultVerbose");
                connector.Send(buf, bufIndex, bufLength, devport);
            }
            else
            {
                throw new KeyNotFoundException(devId);
            }
            return Task.CompletedTask;

            // Runs on the connector's receive loop. Replies under three bytes are ignored without
            // logging; the first non-echo reply completes the wait and later ones are only logged.
            void recvCallback(object sender, UdpRecvEventArgs e)
            {
                if (e.Recv.Length >= 3)//mini response
                {
                    if (!echo(e.Recv, buf.AsSpan().Slice(0, bufLength).ToArray()))
                    {
                        waitTCS.TrySetResult(e.Recv.AsSpan().Slice(0).ToArray());
                    }
                    logger.Verbose($"UDP:Recv [{ByteArrayUtil.ToHexStr(e.Recv, 0, null)}]", "DefaultVerbose");
                }
            }
        }
    }
}
