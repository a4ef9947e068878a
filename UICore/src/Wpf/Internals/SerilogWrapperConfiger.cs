/*
 * Adds two filtered file sinks to a Serilog configuration it is given. Each sub-logger accepts
 * events of every level whose "group" property is a scalar equal to one of its two filter names.
 * It writes them to its own file under the relative "logs" directory, which resolves against the
 * process working directory. Events without a matching group reach neither file.
 */
using Common.Abstractions;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.File;
using System;
using System.Linq;

namespace UICore.Wpf.Internals
{
    class SerilogWrapperConfiger : ISerilogWrapperConfiger
    {
        public string LogDirPath => "logs";

        LoggerConfiguration ISerilogWrapperConfiger.Config(LoggerConfiguration loggerConfiguration)
        {

            // 30f * 1024f * 1024f is 31,457,280 bytes. Each file rolls daily and also on reaching
            // that size, and a null retained count keeps every rolled file.
            return loggerConfiguration
                .WriteTo.Logger(fileLogger => fileLogger.MinimumLevel.Verbose()
                      .Filter.ByIncludingOnly(StreamPair_Veterans_Media_Filter)
                      .WriteTo.File(
                      path: System.IO.Path.Combine(LogDirPath, "VA_Trans.log"),
                      fileSizeLimitBytes: (long)(30f * 1024f * 1024f),
                      outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{Properties:j}] [{ThreadId},{ThreadName}] {Message:lj}{NewLine}{Exception}",
                      rollingInterval: RollingInterval.Day,
                      rollOnFileSizeLimit: true,
                      retainedFileCountLimit: null)
                )
                .WriteTo.Logger(fileLogger => fileLogger.MinimumLevel.Verbose()
                      .Filter.ByIncludingOnly(StreamPair_Virtual_Serial_Filter)
                      .WriteTo.File(
                        path: System.IO.Path.Combine(LogDirPath, "VP_Trans.log"),
                        fileSizeLimitBytes: (long)(30f * 1024f * 1024f),
                        outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{Properties:j}] [{ThreadId},{ThreadName}] {Message:lj}{NewLine}{Exception}",
                        rollingInterval: RollingInterval.Day,
                        rollOnFileSizeLimit: true,
                        retainedFileCountLimit: null)
                )
                ;
        }

        string[] VA_TransFilters = new[] { "VA_Trans", "VirtualPcap" };
        /// <summary>
        /// These names feed VP_Trans.log through StreamPair_Virtual_Serial_Filter.
        /// </summary>
        string[] VS_TransFilters = new[] { "VS_Trans", "VitrulPort" };

        bool StreamPair_Veterans_Media_Filter(LogEvent p)
        {
            // The value is compared with object equality, so only a string group that exactly
            // matches a filter name, case included, passes.
            return p.Properties.TryGetValue("group", out var group) && group is ScalarValue groupKey && VA_TransFilters.Contains(groupKey.Value);
        }
        bool StreamPair_Virtual_Serial_Filter(LogEvent p)
        {
            return p.Properties.TryGetValue("group", out var group) && group is ScalarValue groupKey && VS_TransFilters.Contains(groupKey.Value);
        }

    }
}
