/*
 * A WH_CALLWNDPROCRET hook is installed for one thread. After a window procedure on that thread
 * returns from WM_INITDIALOG, a window of the standard dialog class gets the caption fields
 * written onto its standard button ids. The fields are read at that moment, so a change affects
 * boxes opened afterwards. Register and Unregister must run on the same thread, because the hook
 * handle is thread-static.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace UICore.Wpf
{
    /// <summary>
    /// Gives the buttons of the standard message box the captions set here. Register hooks the
    /// calling thread (Windows only): every message box that thread opens gets renamed buttons
    /// until Unregister.
    /// </summary>
    public static class MessageBoxManager
    {
        /// <summary>
        /// These public fields are shared by all threads and read each time a dialog initializes,
        /// so assigning them before a box is shown changes that box's captions.
        /// </summary>
        public static string OK = "OK";
        public static string Cancel = "Cancel";
        public static string Abort = "Abort";
        public static string Retry = "Retry";
        public static string Ignore = "Ignore";
        public static string Yes = "Yes";
        public static string No = "No";

        private const int WH_CALLWNDPROCRET = 12;
        private const int WM_INITDIALOG = 0x0110;
        private const string DIALOG_CLASS = "#32770";
        // IDOK .. IDNO
        private const int ID_OK = 1, ID_CANCEL = 2, ID_ABORT = 3, ID_RETRY = 4, ID_IGNORE = 5, ID_YES = 6, ID_NO = 7;

        private delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);

        // Kept in a field so the delegate handed to Windows is not collected.
        private static readonly HookProc hookProc = OnCallWndProcRet;

        /// <summary>
        /// Each thread keeps its own handle, so Unregister called on another thread finds
        /// IntPtr.Zero there and removes nothing.
        /// </summary>
        [ThreadStatic]
        private static IntPtr hook;

        public static void Register()
        {
            // A second Register on a thread that already holds a hook does nothing. If
            // SetWindowsHookEx fails it returns IntPtr.Zero, so a later Register tries again.
            if (OperatingSystem.IsWindows() && hook == IntPtr.Zero)
            {
                // A zero module handle and the current thread id make the hook local to this
                // thread, with its procedure in this process.
                hook = SetWindowsHookEx(WH_CALLWNDPROCRET, hookProc, IntPtr.Zero, GetCurrentThreadId());
            }
        }

        public static void Unregister()
        {
            if (hook != IntPtr.Zero)
            {
                UnhookWindowsHookEx(hook);
                hook = IntPtr.Zero;
            }
        }

        private static IntPtr OnCallWndProcRet(int nCode, IntPtr wParam, IntPtr lParam)
        {
            // A negative code must be passed straight on without processing, as the Windows hook
            // rules require.
            if (nCode >= 0)
            {
                // For this hook type lParam points at the message just handled together with its
                // result, laid out as the struct below.
                var msg = Marshal.PtrToStructure<CWPRETSTRUCT>(lParam);
                // A capacity of 16 holds the six-character dialog class name; a longer class name
                // is cut short and then fails to match.
                var className = new StringBuilder(16);
                if (msg.message == WM_INITDIALOG && GetClassName(msg.hwnd, className, className.Capacity) > 0 && className.ToString() == DIALOG_CLASS)
                {
                    // SetDlgItemText on an id the box does not have simply fails, so every id is
                    // written whichever buttons the box shows.
                    SetDlgItemText(msg.hwnd, ID_OK, OK);
                    // A box with a single OK button may give that button the Cancel id.
                    bool onlyCancelId = new[] { ID_OK, ID_ABORT, ID_RETRY, ID_IGNORE, ID_YES, ID_NO }.All(id => GetDlgItem(msg.hwnd, id) == IntPtr.Zero);
                    SetDlgItemText(msg.hwnd, ID_CANCEL, onlyCancelId ? OK : Cancel);
                    SetDlgItemText(msg.hwnd, ID_ABORT, Abort);
                    SetDlgItemText(msg.hwnd, ID_RETRY, Retry);
                    SetDlgItemText(msg.hwnd, ID_IGNORE, Ignore);
                    SetDlgItemText(msg.hwnd, ID_YES, Yes);
                    SetDlgItemText(msg.hwnd, ID_NO, No);
                }
            }
            // The message is always passed on with this thread's handle, so any other hooks on the
            // chain still see it.
            return CallNextHookEx(hook, nCode, wParam, lParam);
        }

        /// <summary>
        /// The field order must match the Windows CWPRETSTRUCT layout, because PtrToStructure
        /// copies the fields by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CWPRETSTRUCT
        {
            public IntPtr lResult;
            public IntPtr lParam;
            public IntPtr wParam;
            public uint message;
            public IntPtr hwnd;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, int dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern int GetCurrentThreadId();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDlgItem(IntPtr hDlg, int nIDDlgItem);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern bool SetDlgItemText(IntPtr hDlg, int nIDDlgItem, string lpString);
    }
}
