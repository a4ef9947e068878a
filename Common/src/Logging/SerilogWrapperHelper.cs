/*
 * Picks the console colour theme: ANSI on every platform except Windows releases with a major
 * version below 10, which get the system console theme.
 */
using Serilog.Configuration;
using Serilog.Sinks.SystemConsole.Themes;
using System;
using System.Runtime.InteropServices;

namespace Common.Logging
{
    public static class SerilogWrapperHelper
    {
        public static ConsoleTheme GetRecommendedStyle()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                if (Environment.OSVersion.Version.Major >= 10)
                {
                    return AnsiConsoleTheme.Code;
                }
                else
                {
                    return SystemConsoleTheme.Colored;
                }
            }
            return AnsiConsoleTheme.Code;
        }
    }
}
