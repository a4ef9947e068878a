// Plain stand-in for the virtual-serial-port ActiveX driver, which cannot be had here (it is a
// device driver). It holds only the members the project's VirtualSerialPort uses, written from
// that caller alone, and lets the project's code compile and run without a port: no port is ever
// created, so CreatePort and Attach return false and no event is ever raised.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace AxVSPortLib
{
    /// <summary>
    /// This class derives from Control, not from AxHost as an imported ActiveX wrapper does, so no
    /// COM control is created or hosted behind these members.
    /// </summary>
    public class AxVSPortAx : Control, ISupportInitialize
    {
        /// <summary>
        /// These are empty here; in an AxHost wrapper, BeginInit and EndInit bracket the
        /// initialization of the underlying control.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        /// <summary>No driver: no port can be created.</summary>
        public bool CreatePort(string portName) => false;
        /// <summary>No driver: there is no existing port to attach to.</summary>
        public bool Attach(string portName) => false;
        public bool Delete() => false;
        public bool SetStrictBaudrate(bool strict) => false;
        public bool WriteArray(byte[] data) => false;
        /// <summary>No driver: nothing was received, so an empty array (never null).</summary>
        public object ReadArray(int count) => Array.Empty<byte>();

        public bool IsCreated => false;
        public string PortOpenAppPath => string.Empty;

        public event _IVSPortAxEvents_OnRxCharEventHandler OnRxChar;
        public event _IVSPortAxEvents_OnDTREventHandler OnDTR;
        public event _IVSPortAxEvents_OnRTSEventHandler OnRTS;
        public event _IVSPortAxEvents_OnRINGEventHandler OnRING;
        public event _IVSPortAxEvents_OnOpenCloseEventHandler OnOpenClose;
        public event _IVSPortAxEvents_OnTimeoutsEventHandler OnTimeouts;
        public event _IVSPortAxEvents_OnLineControlEventHandler OnLineControl;
        public event _IVSPortAxEvents_OnHandflowEventHandler OnHandflow;
        public event _IVSPortAxEvents_OnSpecialCharsEventHandler OnSpecialChars;
        public event _IVSPortAxEvents_OnBaudRateEventHandler OnBaudRate;
        public event _IVSPortAxEvents_OnEventEventHandler OnEvent;
        public event _IVSPortAxEvents_OnBreakEventHandler OnBreak;
    }

    public delegate void _IVSPortAxEvents_OnRxCharEventHandler(object sender, _IVSPortAxEvents_OnRxCharEvent e);
    public delegate void _IVSPortAxEvents_OnDTREventHandler(object sender, _IVSPortAxEvents_OnDTREvent e);
    public delegate void _IVSPortAxEvents_OnRTSEventHandler(object sender, _IVSPortAxEvents_OnRTSEvent e);
    public delegate void _IVSPortAxEvents_OnRINGEventHandler(object sender, _IVSPortAxEvents_OnRINGEvent e);
    public delegate void _IVSPortAxEvents_OnOpenCloseEventHandler(object sender, _IVSPortAxEvents_OnOpenCloseEvent e);
    public delegate void _IVSPortAxEvents_OnTimeoutsEventHandler(object sender, _IVSPortAxEvents_OnTimeoutsEvent e);
    public delegate void _IVSPortAxEvents_OnLineControlEventHandler(object sender, _IVSPortAxEvents_OnLineControlEvent e);
    public delegate void _IVSPortAxEvents_OnHandflowEventHandler(object sender, _IVSPortAxEvents_OnHandflowEvent e);
    public delegate void _IVSPortAxEvents_OnSpecialCharsEventHandler(object sender, _IVSPortAxEvents_OnSpecialCharsEvent e);
    public delegate void _IVSPortAxEvents_OnBaudRateEventHandler(object sender, _IVSPortAxEvents_OnBaudRateEvent e);
    public delegate void _IVSPortAxEvents_OnEventEventHandler(object sender, _IVSPortAxEvents_OnEventEvent e);
    public delegate void _IVSPortAxEvents_OnBreakEventHandler(object sender, _IVSPortAxEvents_OnBreakEvent e);

    // Event classes with public lower-case fields, as an ActiveX interop import has them.
    public class _IVSPortAxEvents_OnRxCharEvent
    {
        public int count;
        public _IVSPortAxEvents_OnRxCharEvent(int count) { this.count = count; }
    }

    public class _IVSPortAxEvents_OnDTREvent
    {
        public bool dtr;
        public _IVSPortAxEvents_OnDTREvent(bool dtr) { this.dtr = dtr; }
    }

    public class _IVSPortAxEvents_OnRTSEvent
    {
        public bool rts;
        public _IVSPortAxEvents_OnRTSEvent(bool rts) { this.rts = rts; }
    }

    public class _IVSPortAxEvents_OnRINGEvent
    {
        public bool ring;
        public _IVSPortAxEvents_OnRINGEvent(bool ring) { this.ring = ring; }
    }

    public class _IVSPortAxEvents_OnOpenCloseEvent
    {
        public bool opened;
        public _IVSPortAxEvents_OnOpenCloseEvent(bool opened) { this.opened = opened; }
    }

    public class _IVSPortAxEvents_OnTimeoutsEvent
    {
        public int readIntervalTimeout, readTotalTimeoutConstant, readTotalTimeoutMultiplier;
        public int writeTotalTimeoutConstant, writeTotalTimeoutMultiplier;
        public _IVSPortAxEvents_OnTimeoutsEvent(int readIntervalTimeout, int readTotalTimeoutConstant, int readTotalTimeoutMultiplier,
            int writeTotalTimeoutConstant, int writeTotalTimeoutMultiplier)
        {
            this.readIntervalTimeout = readIntervalTimeout;
            this.readTotalTimeoutConstant = readTotalTimeoutConstant;
            this.readTotalTimeoutMultiplier = readTotalTimeoutMultiplier;
            this.writeTotalTimeoutConstant = writeTotalTimeoutConstant;
            this.writeTotalTimeoutMultiplier = writeTotalTimeoutMultiplier;
        }
    }

    public class _IVSPortAxEvents_OnLineControlEvent
    {
        /// <summary>The caller casts parity to System.IO.Ports.Parity and maps stopBits 0 to One, 2 to Two.</summary>
        public int stopBits, parity, wordLength;
        public _IVSPortAxEvents_OnLineControlEvent(int stopBits, int parity, int wordLength)
        {
            this.stopBits = stopBits;
            this.parity = parity;
            this.wordLength = wordLength;
        }
    }

    public class _IVSPortAxEvents_OnHandflowEvent
    {
        public int controlHandShake, flowReplace, xOffLimit, xOnLimit;
        public _IVSPortAxEvents_OnHandflowEvent(int controlHandShake, int flowReplace, int xOffLimit, int xOnLimit)
        {
            this.controlHandShake = controlHandShake;
            this.flowReplace = flowReplace;
            this.xOffLimit = xOffLimit;
            this.xOnLimit = xOnLimit;
        }
    }

    public class _IVSPortAxEvents_OnSpecialCharsEvent
    {
        public int breakChar, eofChar, errorChar, eventChar;
        public _IVSPortAxEvents_OnSpecialCharsEvent(int breakChar, int eofChar, int errorChar, int eventChar)
        {
            this.breakChar = breakChar;
            this.eofChar = eofChar;
            this.errorChar = errorChar;
            this.eventChar = eventChar;
        }
    }

    public class _IVSPortAxEvents_OnBaudRateEvent
    {
        public int baudrate;
        public _IVSPortAxEvents_OnBaudRateEvent(int baudrate) { this.baudrate = baudrate; }
    }

    public class _IVSPortAxEvents_OnEventEvent
    {
        public int evtMask;
        public _IVSPortAxEvents_OnEventEvent(int evtMask) { this.evtMask = evtMask; }
    }

    public class _IVSPortAxEvents_OnBreakEvent
    {
        public bool bBreak;
        public _IVSPortAxEvents_OnBreakEvent(bool bBreak) { this.bBreak = bBreak; }
    }
}
