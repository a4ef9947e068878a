/*
 * Opens a file or program through the Windows shell, optionally waits for it to exit and returns
 * its exit code. Every other platform throws PlatformNotSupportedException.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Common.Utils
{
	public static class FileExtension
	{
		public static int OpenFile(string file, bool wait) 
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				// Process.Start can return null when the shell reuses an existing process. A null
				// here means there is no process to wait for.
				using (var process = Process.Start(new ProcessStartInfo(file)
				{
					UseShellExecute = true,
					CreateNoWindow = false
				}))
				{
					if (wait && process != null)
					{
						process.WaitForExit();
						return process.ExitCode;
					}
				}
				// Without wait, or when the shell returns no process, the result is 0, so a 0 does
				// not tell success apart from not having waited.
				return 0;
			}
			else if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
				throw new PlatformNotSupportedException("Linux");
            }
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				throw new PlatformNotSupportedException("OSX");
			}
			else
			{
				throw new PlatformNotSupportedException(RuntimeInformation.OSDescription);
			}
		}

		/// <summary>
		/// Works like the overload above but passes args as the command line; with UseShellExecute
		/// the file can be a document or a URL as well as an executable.
		/// </summary>
		public static int OpenFile(string file, string args, bool wait) 
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				using (var process = Process.Start(new ProcessStartInfo(file, args)
				{
					UseShellExecute = true,
					CreateNoWindow = false
				}))
				{
					if (wait && process != null)
					{
						process.WaitForExit();
						return process.ExitCode;
					}
				}
				return 0;
			}
			else if(RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
				throw new PlatformNotSupportedException("Linux");
            }
			else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				throw new PlatformNotSupportedException("OSX");
			}
			else
			{
				throw new PlatformNotSupportedException(RuntimeInformation.OSDescription);
			}
		}
	}
}
