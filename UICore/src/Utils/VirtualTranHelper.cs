using Common.Utils;
using System;
using System.IO;

namespace UICore.Utils
{
    /// <summary>
    /// Checks for the virtual-serial-port ActiveX driver the service needs, and runs its installer
    /// shipped beside the program.
    /// </summary>
    public static class VirtualTranHelper
    {
        private const string VSPORT_PROG_ID = "VSPort.VSPortAx";
        private static readonly string VSPORT_INSTALLER = Path.Combine(AppContext.BaseDirectory, "vsport", "setup.exe");

        /// <summary>
        /// True when the driver's ActiveX class is registered (Windows only).
        /// </summary>
        public static bool CheckVSportInstalled()
        {
            return OperatingSystem.IsWindows() && Type.GetTypeFromProgID(VSPORT_PROG_ID) != null;
        }

        /// <summary>
        /// 0 when the installer succeeded, -1 when it is not there, otherwise its exit code.
        /// Without showInstaller it runs silently.
        /// </summary>
        public static int InstallVSport(bool showInstaller)
        {
            if (!File.Exists(VSPORT_INSTALLER))
            {
                return -1;
            }
            VSPORT_INSTALLER.Output(showInstaller ? string.Empty : "/S", out int exitCode, out _);
            return exitCode;
        }
    }
}
