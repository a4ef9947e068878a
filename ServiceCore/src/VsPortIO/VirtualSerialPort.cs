/*
 * Wraps an ActiveX virtual serial port control hosted in a WinForms panel: the constructor creates
 * the named port (or attaches to an existing one), subscribes to the control's events and forwards
 * open/close, baud-rate, line-control and received-data events to single callbacks set by the
 * owner. Received bytes go straight to the data callback when both packaging limits are zero.
 * Otherwise each chunk is wrapped in a pooled ArraySegmentOwner and queued on a bounded channel,
 * and a background PackageRead loop regroups the chunks into packets by size or time.
 * ChangeVsPortParams starts or stops that loop at runtime, and Dispose unsubscribes, deletes the
 * port and removes the control.
 */
using AxVSPortLib;
using Common;
using Common.Abstractions;
using Common.NativeClasses;
using Common.Rpc.Grpc.Device;
using Microsoft.Extensions.ObjectPool;
using ServiceCore.DataStoreage;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ServiceCore.VsPortIO
{
    internal class VirtualSerialPort : IDisposable
    {
        /// <summary>
        /// Pooled holder for one received chunk, which lets the packaging loop consume a chunk
        /// across several packets by advancing its start instead of copying the remainder.
        /// </summary>
        class ArraySegmentOwner : IDisposable
        {
            private static ObjectPool<ArraySegmentOwner> objectPool;

            static ArraySegmentOwner()
            {
                // The pool keeps at most this many idle instances, read from an environment
                // variable with a default of 1024.
                objectPool = new DefaultObjectPoolProvider()
                {
                    MaximumRetained = GlobalConstant.GetEnvironmentVariable<int>("LANRABEX_SERIAL_PACKAGE_ARRAY_SEGMENT_POOL_LENGTH", 1024)
                }.Create<ArraySegmentOwner>();
            }

            public ArraySegmentOwner()
            {

            }

            private ArraySegment<byte>? segment;

            /// <summary>
            /// Throws while no segment is set, that is before Create or after Dispose, so a
            /// returned instance cannot be read by mistake.
            /// </summary>
            public ArraySegment<byte> Segment
            {
                get
                {
                    if (segment == null)
                    {
                        throw new NullReferenceException();
                    }

                    return segment.Value;
                }
                private set
                {
                    segment = value;
                }
            }

            public void Advance(int count)
            {
                // The new segment always runs to the end of the array, which holds because Create
                // wraps a whole array; for an 80-byte array at offset 0, Advance(20) gives offset
                // 20 and count 60.
                segment = new ArraySegment<byte>(Segment.Array, Segment.Offset + count, Segment.Array.Length - Segment.Offset - count);
            }

            /// <summary>
            /// Wraps the whole received array without copying it, in an instance taken from the
            /// pool.
            /// </summary>
            public static ArraySegmentOwner Create(byte[] bytes)
            {
                ArraySegmentOwner asegmentOwner = objectPool.Get();
                asegmentOwner.segment = new ArraySegment<byte>(bytes);
                return asegmentOwner;
            }

            /// <summary>
            /// Clears the segment before returning to the pool so a reused instance holds nothing
            /// until Create sets a new one.
            /// </summary>
            public void Dispose()
            {
                segment = null;
                objectPool.Return(this);
            }
        }

        private const string LOG_GROUP = "VirtualPort";

        private AxVSPortAx axVSPortAx;
        private readonly ISimpleLogger logger;
        private readonly string comport;

        private readonly Panel control;

        /// <summary>
        /// Becomes true only after the port was created or attached and every event was subscribed.
        /// </summary>
        public bool createFlag = false;
        private bool disposedValue;
        /// <summary>
        /// Packaging limits in milliseconds and bytes, clamped to zero or more; both zero means
        /// received data is forwarded unpackaged.
        /// </summary>
        private int packageTime;
        private int packageLength;
        /// <summary>
        /// Runs the PackageRead loop; it is started only when a limit is positive and is cleared
        /// when ChangeVsPortParams turns packaging off.
        /// </summary>
        private Task packageTask;
        /// <summary>
        /// Replaced by a fresh channel whenever the port opens and whenever PackageRead starts, so
        /// chunks still queued in the old channel are not read.
        /// </summary>
        private Channel<ArraySegmentOwner> buffersChannel;

        private Action<byte[]> onRxCharEventHandler;
        private Action<bool, string> onOnOpenCloseEventHandler;
        private Action<int> onBaudRateEventHandler;
        private Action<(StopBits stopBits, Parity parity, int wordLength)> onLineControlEventHandler;

        /// <summary>
        /// The optional vsPortParams only overrides the strict-baud-rate setting; packaging limits
        /// always come from globalChannelParams. COM is initialized for the thread before the
        /// ActiveX control is built and uninitialized again if any step fails, after which the
        /// exception is rethrown.
        /// </summary>
        internal VirtualSerialPort(ISimpleLogger logger, string comport, Panel control, VsPortParams vsPortParams, ChannelParams globalChannelParams)
        {
            if (globalChannelParams == null)
            {
                throw new ArgumentNullException(nameof(globalChannelParams));
            }

            this.logger = logger;
            this.comport = comport;
            this.control = control ?? throw new ArgumentNullException(nameof(control));

            packageTime = Math.Max(globalChannelParams.PackageTime, 0);
            packageLength = Math.Max(globalChannelParams.PackageLength, 0);

            try
            {
                bool simBaudRate = vsPortParams?.SimBaudRate ?? globalChannelParams.SimBaudRate;
                logger.Verbose($"create vsport {comport} {simBaudRate}");
                Ole32Helper.CoInitialize();
                axVSPortAx = new AxVSPortAx();
                ((System.ComponentModel.ISupportInitialize)(axVSPortAx)).BeginInit();
                control.Controls.Add(axVSPortAx);
                ((System.ComponentModel.ISupportInitialize)(axVSPortAx)).EndInit();
                createFlag = false;

                // Creating the port is tried first; when that returns false the control attaches
                // to an existing port of the same name, and if both fail the throw below runs the
                // cleanup in the catch.
                if (axVSPortAx.CreatePort(comport) || axVSPortAx.Attach(comport))
                {
                    {
                        axVSPortAx.OnRxChar += new _IVSPortAxEvents_OnRxCharEventHandler(AxVSPortAx1_OnRxChar);
                        axVSPortAx.OnDTR += new _IVSPortAxEvents_OnDTREventHandler(AxVSPortAx_OnDTR);
                        axVSPortAx.OnRTS += new _IVSPortAxEvents_OnRTSEventHandler(AxVSPortAx_OnRTS);
                        axVSPortAx.OnRING += new _IVSPortAxEvents_OnRINGEventHandler(AxVSPortAx_OnRING);
                        axVSPortAx.OnOpenClose += new _IVSPortAxEvents_OnOpenCloseEventHandler(AxVSPortAx1_OnOpenClose);
                        axVSPortAx.OnTimeouts += new _IVSPortAxEvents_OnTimeoutsEventHandler(AxVSPortAx_OnTimeouts);
                        axVSPortAx.OnLineControl += new _IVSPortAxEvents_OnLineControlEventHandler(AxVSPortAx1_OnLineControl);
                        axVSPortAx.OnHandflow += new _IVSPortAxEvents_OnHandflowEventHandler(AxVSPortAx_OnHandflow);
                        axVSPortAx.OnSpecialChars += new _IVSPortAxEvents_OnSpecialCharsEventHandler(AxVSPortAx_OnSpecialChars);
                        axVSPortAx.OnBaudRate += new _IVSPortAxEvents_OnBaudRateEventHandler(AxVSPortAx1_OnBaudRate);
                        axVSPortAx.OnEvent += new _IVSPortAxEvents_OnEventEventHandler(AxVSPortAx_OnEvent);
                        axVSPortAx.OnBreak += new _IVSPortAxEvents_OnBreakEventHandler(AxVSPortAx_OnBreak);
                        axVSPortAx.SetStrictBaudrate(simBaudRate);

                        createFlag = true;
                        logger.Debug($"VirtualSerialPort.ctor {createFlag}", LOG_GROUP);

                        // The packaging loop is needed only when a limit is positive; otherwise
                        // the receive handler forwards data itself.
                        if (packageTime > 0 || packageLength > 0)
                        {
                            packageTask = PackageRead();
                        }
                    }
                }
                else
                {
                    throw new Exception("CreatePort or Attach failed.");
                }
            }
            catch (Exception ex)
            {
                logger.Error($"VirtualSerialPort constructors failed!", ex, LOG_GROUP);
                Ole32Helper.CoUninitialize();
                throw;
            }
        }

        internal string ComPort
        {
            get { return comport; }
        }

        internal void WriteData(byte[] data)
        {
            axVSPortAx.WriteArray(data);
        }
        /// <summary>
        /// Takes the strict-baud-rate setting at once, then handles three cases. If packaging goes
        /// from on to off, the loop is stopped. If it stays on with new limits, the running loop
        /// picks them up at its next condition check. If it goes from off to on, a new loop is
        /// started with a fresh channel. For example, going from (0, 0) to (50, 0) starts the loop,
        /// and going back to (0, 0) stops it.
        /// </summary>
        internal void ChangeVsPortParams(bool simBaudRate, int packageTime, int packageLength)
        {
            axVSPortAx.SetStrictBaudrate(simBaudRate);
            int newPackageTime = Math.Max(packageTime, 0);
            int newPackageLength = Math.Max(packageLength, 0);
            if (this.packageTime != newPackageTime || this.packageLength != newPackageLength)
            {
                if (this.packageTime > 0 || this.packageLength > 0)
                {
                    if (newPackageTime == 0 && newPackageLength == 0)
                    {
                        {
                            // The limits must be zero before Wait, because the loop exits only
                            // when it sees both at zero; in the other order Wait would block
                            // forever.
                            this.packageTime = newPackageTime;
                            this.packageLength = newPackageLength;
                            packageTask.Wait();
                            packageTask.Dispose();
                            packageTask = null;
                        }
                    }
                    else
                    {
                        this.packageTime = newPackageTime;
                        this.packageLength = newPackageLength;
                    }
                }
                else
                {
                    this.packageTime = newPackageTime;
                    this.packageLength = newPackageLength;
                    packageTask = PackageRead();
                }
            }
        }

        /// <summary>
        /// Each setter replaces the one stored callback for its event rather than adding to it.
        /// </summary>
        internal void SetOnOpenCloseEventHandler(Action<bool, string> handler)
        {
            onOnOpenCloseEventHandler = handler;
        }
        internal void SetOnBaudRateEventHandler(Action<int> handler)
        {
            onBaudRateEventHandler = handler;
        }
        internal void SetOnLineControlEventHandler(Action<(StopBits stopBits, Parity parity, int wordLength)> handler)
        {
            onLineControlEventHandler = handler;
        }
        internal void SetOnRxCharEventHandler(Action<byte[]> handler)
        {
            onRxCharEventHandler = handler;
        }
        /// <summary>
        /// Only the data and open/close callbacks are cleared; the baud-rate and line-control
        /// callbacks stay set.
        /// </summary>
        private void CleanHandler()
        {
            onRxCharEventHandler = null;
            onOnOpenCloseEventHandler = null;
        }

        /// <summary>
        /// This handler and the ones down to the DTR handler only log the event's values at verbose
        /// level and forward nothing.
        /// </summary>
        private void AxVSPortAx_OnBreak(object sender, _IVSPortAxEvents_OnBreakEvent e)
        {
            logger.Verbose($"AxVSPortAx_OnBreak {e.bBreak}", LOG_GROUP);
        }

        private void AxVSPortAx_OnEvent(object sender, _IVSPortAxEvents_OnEventEvent e)
        {
            logger.Verbose($"AxVSPortAx_OnEvent {e.evtMask}", LOG_GROUP);
        }

        private void AxVSPortAx_OnSpecialChars(object sender, _IVSPortAxEvents_OnSpecialCharsEvent e)
        {
            logger.Verbose($"AxVSPortAx_OnSpecialChars {e.breakChar} {e.eofChar} {e.errorChar} {e.eventChar}", LOG_GROUP);
        }

        private void AxVSPortAx_OnHandflow(object sender, _IVSPortAxEvents_OnHandflowEvent e)
        {
            logger.Verbose($"AxVSPortAx_OnHandflow {e.controlHandShake} {e.flowReplace} {e.xOffLimit} {e.xOnLimit}", LOG_GROUP);
        }

        private void AxVSPortAx_OnTimeouts(object sender, _IVSPortAxEvents_OnTimeoutsEvent e)
        {
            logger.Verbose($"AxVSPortAx_OnTimeouts {e.readIntervalTimeout} {e.readTotalTimeoutConstant} {e.readTotalTimeoutMultiplier} {e.writeTotalTimeoutConstant} {e.writeTotalTimeoutMultiplier}", LOG_GROUP);
        }

        private void AxVSPortAx_OnRING(object sender, _IVSPortAxEvents_OnRINGEvent e)
        {
            logger.Verbose($"AxVSPortAx_OnRING {e.ring}", LOG_GROUP);
        }

        private void AxVSPortAx_OnRTS(object sender, _IVSPortAxEvents_OnRTSEvent e)
        {
            logger.Verbose($"AxVSPortAx_OnRTS {e.rts}", LOG_GROUP);
        }

        private void AxVSPortAx_OnDTR(object sender, _IVSPortAxEvents_OnDTREvent e)
        {
            logger.Verbose($"AxVSPortAx_OnDTR {e.dtr}", LOG_GROUP);
        }

        private void AxVSPortAx1_OnBaudRate(object sender, _IVSPortAxEvents_OnBaudRateEvent e)
        {
            logger.Debug($"AxVSPortAx1_OnBaudRate {e.baudrate}", LOG_GROUP);
            onBaudRateEventHandler?.Invoke(e.baudrate);
        }

        /// <summary>
        /// On open, a new bounded channel replaces the current one, with its capacity taken from an
        /// environment variable that defaults to 1024. The callback gets the open flag and the
        /// control's PortOpenAppPath in both cases.
        /// </summary>
        private void AxVSPortAx1_OnOpenClose(object sender, _IVSPortAxEvents_OnOpenCloseEvent e)
        {
            if (e.opened)
            {
                logger.Debug($"AxVSPortAx1_OnOpenClose {e.opened} {axVSPortAx.PortOpenAppPath}", LOG_GROUP);
                buffersChannel = Channel.CreateBounded<ArraySegmentOwner>(GlobalConstant.GetEnvironmentVariable<int>("LANRABEX_SERIAL_PACKAGE_ARRAY_SEGMENT_BUFFER_LENGTH", 1024));
            }
            else
            {
                logger.Debug($"AxVSPortAx1_OnOpenClose {e.opened}", LOG_GROUP);
            }
            onOnOpenCloseEventHandler?.Invoke(e.opened, axVSPortAx.PortOpenAppPath);
        }

        private void AxVSPortAx1_OnLineControl(object sender, _IVSPortAxEvents_OnLineControlEvent e)
        {
            logger.Debug($"AxVSPortAx1_OnLineControl {e.parity} {e.stopBits} {e.wordLength}", LOG_GROUP);
            // Only 0 and 2 are mapped; any other value becomes StopBits.None, while parity is cast
            // directly from the control's value.
            var stopBits = e.stopBits switch
            {
                0 => StopBits.One,
                2 => StopBits.Two,
                _ => StopBits.None,
            };
            onLineControlEventHandler?.Invoke((stopBits, (Parity)e.parity, e.wordLength));
        }

        /// <summary>
        /// Reads exactly the count of bytes the event reports. Unpackaged data reaches the callback
        /// on the control's event thread. Packaged data is queued instead, and when the bounded
        /// channel is full, TryWrite returns false and the chunk is not queued.
        /// </summary>
        private void AxVSPortAx1_OnRxChar(object sender, _IVSPortAxEvents_OnRxCharEvent e)
        {
            var bytes = axVSPortAx.ReadArray(e.count) as byte[];
            logger.Debug($"AxVSPortAx1_OnRxChar {e.count}", LOG_GROUP);
            if (packageTime == 0 && packageLength == 0)
            {
                onRxCharEventHandler?.Invoke(bytes);
            }
            else
            {
                buffersChannel.Writer.TryWrite(ArraySegmentOwner.Create(bytes));
            }
        }

        /// <summary>
        /// Creates the channel the loop reads and runs the loop on the thread pool. Each outer pass
        /// builds and emits at most one packet, and the loop ends once the control is gone or both
        /// limits are zero.
        /// </summary>
        private Task PackageRead()
        {
            buffersChannel = Channel.CreateBounded<ArraySegmentOwner>(GlobalConstant.GetEnvironmentVariable<int>("LANRABEX_SERIAL_PACKAGE_ARRAY_SEGMENT_BUFFER_LENGTH", 1024));
            return Task.Run(async () =>
            {
                while (axVSPortAx != null && (packageTime > 0 || packageLength > 0))
                {
                    // Counts the bytes copied into the current packet; startTime marks the
                    // packet's time window.
                    int length = 0;
                    var startTime = DateTime.Now;
                    MemoryStream memoryStream = null;
                    // A packet is emitted only once it holds data and one limit is reached:
                    // packageLength bytes, packageTime ms since the first byte, or more than 1 MiB
                    // buffered, or when the loop is to end (what it holds goes out first). With
                    // packageLength 100 and two 80-byte chunks, the first packet takes 80 plus 20
                    // and the remaining 60 start the next packet.
                    while (axVSPortAx != null && (packageTime > 0 || packageLength > 0) && !(length > 0 && ((packageLength > 0 && length >= packageLength) || (packageTime > 0 && DateTime.Now - startTime >= TimeSpan.FromMilliseconds(packageTime)) || (memoryStream?.Position ?? 0) > (1 * 1024 * 1024))))
                    {
                        // While nothing has been collected, an elapsed window is restarted so idle
                        // time is not charged to the next packet; a window may still be partly
                        // used when data arrives, so with packageTime 50 and a first byte 30 ms
                        // in, the packet goes out about 20 ms later.
                        if (packageTime > 0 && length == 0 && DateTime.Now - startTime >= TimeSpan.FromMilliseconds(packageTime))
                        {
                            startTime = DateTime.Now;
                        }

                        // The chunk is peeked rather than read so that a partly used chunk stays
                        // at the head of the channel for the next packet.
                        if (buffersChannel.Reader.TryPeek(out var owner))
                        {
                            if (owner.Segment.Count == 0)
                            {
                                // A fully consumed chunk is removed here, and its disposal returns
                                // the holder to the pool; continue re-checks the emit conditions
                                // before reading further.
                                using var buffersOwner = await buffersChannel.Reader.ReadAsync();
                                continue;
                            }

                            memoryStream ??= new();
                            // With no length limit the whole chunk is taken; otherwise only what
                            // fills the packet, so at length 70, packageLength 100 and a 50-byte
                            // chunk, 30 bytes are taken and 20 remain.
                            var count = packageLength > 0 && owner.Segment.Count + length >= packageLength ? packageLength - length : owner.Segment.Count;
                            memoryStream.Write(owner.Segment.Array, owner.Segment.Offset, count);
                            length += count;
                            owner.Advance(count);
                        }
                        else
                        {
                            // Polls an empty channel every millisecond instead of awaiting a read,
                            // so time limits and stop conditions keep being checked.
                            await Task.Delay(1);
                        }
                    }

                    // Emitted packets reach the data callback on a thread-pool thread, not on the
                    // control's event thread.
                    if (length > 0)
                    {
                        logger.Debug($"PackageRead PackageTime: {packageTime} PackageLength: {packageLength} Length: {length}", LOG_GROUP);
                        var buffer = memoryStream.ToArray();
                        memoryStream.Dispose();
                        memoryStream = null;
                        onRxCharEventHandler?.Invoke(buffer);
                    }

                    memoryStream = null;
                }

            });
        }

        /// <summary>
        /// disposedValue makes repeated calls do nothing; all the work happens only when called
        /// with disposing true.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    CleanHandler();
                    // Events are detached and the port deleted only when the control reports it
                    // was created, but the control is always removed from the panel and disposed.
                    // Setting the field to null also makes a running PackageRead loop exit at its
                    // next check.
                    if (axVSPortAx != null)
                    {
                        if (axVSPortAx.IsCreated)
                        {
                            axVSPortAx.OnRxChar -= new _IVSPortAxEvents_OnRxCharEventHandler(AxVSPortAx1_OnRxChar);
                            axVSPortAx.OnDTR -= new _IVSPortAxEvents_OnDTREventHandler(AxVSPortAx_OnDTR);
                            axVSPortAx.OnRTS -= new _IVSPortAxEvents_OnRTSEventHandler(AxVSPortAx_OnRTS);
                            axVSPortAx.OnRING -= new _IVSPortAxEvents_OnRINGEventHandler(AxVSPortAx_OnRING);
                            axVSPortAx.OnOpenClose -= new _IVSPortAxEvents_OnOpenCloseEventHandler(AxVSPortAx1_OnOpenClose);
                            axVSPortAx.OnTimeouts -= new _IVSPortAxEvents_OnTimeoutsEventHandler(AxVSPortAx_OnTimeouts);
                            axVSPortAx.OnLineControl -= new _IVSPortAxEvents_OnLineControlEventHandler(AxVSPortAx1_OnLineControl);
                            axVSPortAx.OnHandflow -= new _IVSPortAxEvents_OnHandflowEventHandler(AxVSPortAx_OnHandflow);
                            axVSPortAx.OnSpecialChars -= new _IVSPortAxEvents_OnSpecialCharsEventHandler(AxVSPortAx_OnSpecialChars);
                            axVSPortAx.OnBaudRate -= new _IVSPortAxEvents_OnBaudRateEventHandler(AxVSPortAx1_OnBaudRate);
                            axVSPortAx.OnEvent -= new _IVSPortAxEvents_OnEventEventHandler(AxVSPortAx_OnEvent);
                            axVSPortAx.OnBreak -= new _IVSPortAxEvents_OnBreakEventHandler(AxVSPortAx_OnBreak);
                            axVSPortAx.Delete();
                        }
                        control.Controls.Remove(axVSPortAx);
                        axVSPortAx.Dispose();
                        axVSPortAx = null;
                    }
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
