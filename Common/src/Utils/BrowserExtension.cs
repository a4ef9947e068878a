/*
 * Opens a URL in the system's default handler by starting the platform's launcher: the Windows
 * shell, xdg-open on Linux or open on macOS. On any other platform it returns without doing
 * anything.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Common.Utils
{
    public static class BrowserExtension
    {
        public static void OpenBrowser(string url)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // With UseShellExecute the URL itself is the file name, so the shell picks the
                // registered handler; the using block only disposes the Process object and neither
                // waits for nor closes the browser.
                using (var process = new Process()
                {
                    StartInfo = new ProcessStartInfo(url)
                    {
                        UseShellExecute = true,
                        CreateNoWindow = true
                    }
                })
                {
                    process.Start();
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                using (var process = new Process()
                {
                    StartInfo = new ProcessStartInfo("xdg-open", url)
                })
                {
                    process.Start();
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                using (var process = new Process()
                {
                    StartInfo = new ProcessStartInfo("open", url)
                }) 
                { 
                    process.Start(); 
                }
            }
        }
    }
}
