/*
 * Groups platform checks: whether a bundled wmic.exe exists, reading the machine UUID through it
 * on Windows, running callbacks for each OS, and telling Windows 7 and 8 apart by OS version.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Common.Utils
{
	public static class EnvironmentExtension
	{
		public static bool GetMachineUUIDSupported()
        {
            // Only checks for the file under bin in the application base directory, the same path
            // GetMachineUUID runs.
            return File.Exists($"{AppContext.BaseDirectory}\\bin\\wmic.exe");
		}

        public static Guid GetMachineUUID()
        {
            // Outside Windows this throws; if the last line of the wmic output is not a GUID,
            // Guid.Parse throws FormatException.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // Guid.Parse gets the last non-empty line of the wmic output, after the header line.
                // The exit code and error output are ignored.
                var lines = ProcessExtensions.Output($"{AppContext.BaseDirectory}\\bin\\wmic.exe",
                    "csproduct get uuid", out var code, out var error).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                return Guid.Parse(lines[lines.Length - 1].Trim());
            }
            else
            {
                throw new PlatformNotSupportedException();
            }
        }


		/// <summary>
		/// 根据操作系统类型来执行
		/// </summary>
		public static void RunOnOSPlatform(Action windowsAction = null, Action linuxAction = null, Action osxAction = null)
        {
            // The three checks are separate ifs, so each action whose platform matches runs; with
            // all callbacks null nothing happens.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                windowsAction?.Invoke();
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                linuxAction?.Invoke();
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                osxAction?.Invoke();
            }
        }

		public static T RunOnOSPlatform<T>(Func<T> windowsFunc = null, Func<T> linuxFunc = null, Func<T> osxFunc = null)
		{
			// A null callback for the matching platform gives default(T), the same result as an
			// unrecognised platform.
			T _RunFunc(Func<T> func) => func != null ? func.Invoke() : default;

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return _RunFunc(windowsFunc);
			}

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
			{
				return _RunFunc(linuxFunc);
			}

			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				return _RunFunc(osxFunc);
			}

			return default;
		}

    /// <summary>
    /// Windows 7 系统判断
    /// </summary>
		public static bool IsWin7()
        {
            // Windows 7 reports version 6.1 and Windows 8 reports 6.2, so only the major and minor
            // numbers are compared.
            return Environment.OSVersion.Version.Major == 6 ? Environment.OSVersion.Version.Minor == 1 ? true : false : false;
        }

        /// <summary>
        /// Windows 8 系统判断
        /// </summary>
		public static bool IsWin8()
        {
            return Environment.OSVersion.Version.Major == 6 ? Environment.OSVersion.Version.Minor == 2 ? true : false : false;
        }
    }
}
