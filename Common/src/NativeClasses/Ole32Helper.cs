using System;
using System.Runtime.InteropServices;

namespace Common.NativeClasses
{
    public static class Ole32Helper
    {
        [DllImport("ole32.dll")]
        private static extern int CoInitialize(IntPtr reserved);

        [DllImport("ole32.dll")]
        public static extern void CoUninitialize();

        public static int CoInitialize() => CoInitialize(IntPtr.Zero);
    }
}
