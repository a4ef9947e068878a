/*
 * Builds the process-wide Serilog logger and exposes level methods that tag each event with a
 * "group" property and mask registered sensitive strings before writing. The constructor reads
 * per-group minimum levels from the "logging" JSON config and writes to the console. It also
 * splits events by level into three rolling files, then lets an optional configurer adjust the
 * setup before the logger is created. AddSensitive can be called at any time, and its strings are
 * masked in everything logged afterwards.
 */
using Common.Abstractions;
using Common.Configurations;
using Common.Utils;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Filters;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Common.Logging
{
    internal class SerilogWrapper : ISimpleLogger
    {
        private readonly ILogger logger;
        /// <summary>
        /// A concurrent collection, so AddSensitive and logging calls may run on different threads.
        /// </summary>
        private readonly ConcurrentBag<string> sensitive;
        /// <summary>
        /// Maps a group name to the lowest level that group may emit; groups that are not listed
        /// are not filtered.
        /// </summary>
        private readonly Dictionary<string, LogEventLevel> filterGroups;
        public SerilogWrapper(ConfigHelper confighelper, ISerilogWrapperConfiger serilogWrapperConfiger = null)
        {
            // With an empty or null prefix the file names carry no prefix; prefix "P" gives
            // "P_logfile.log" and so on.
            string logPrefix = string.IsNullOrEmpty(GlobalConstant.ENV_SERILOGWRAPPER_PREFIX)
                ? string.Empty
                : $"{GlobalConstant.ENV_SERILOGWRAPPER_PREFIX}_";
            sensitive = new ConcurrentBag<string>();
            // Blocks on the async read. A null config or null FilterGroups leaves an empty map, so
            // no group filtering happens.
            LoggingConfig loggingConfig = confighelper.GetJsonFileConfigAsync<LoggingConfig>("logging").GetAwaiter().GetResult();
            filterGroups = loggingConfig?.FilterGroups ?? new Dictionary<string, LogEventLevel>();
            // The global switch starts at Information, so Verbose and Debug events are dropped
            // unless the configurer lowers the minimum level.
            var globalControlSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
            var consoleControlSwitch = new LoggingLevelSwitch(LogEventLevel.Information);

            LoggerConfiguration loggerConfiguration = new LoggerConfiguration()
              .Enrich.WithThreadId()
              .Enrich.WithThreadName()
              .Enrich.WithProperty("ver", "1")
              .MinimumLevel.ControlledBy(globalControlSwitch)
              .Filter.ByExcluding(l => Matching.WithProperty<string>("group", g => filterGroups.ContainsKey(g) && filterGroups[g] > l.Level)(l))
              .WriteTo.Console(
                  restrictedToMinimumLevel: LogEventLevel.Verbose,
                  outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{Properties:j}] [{ThreadId},{ThreadName}] {Message:lj}{NewLine}{Exception}",
                  levelSwitch: consoleControlSwitch,
                  theme: SerilogWrapperHelper.GetRecommendedStyle())
              .WriteTo.Logger(fileLogger =>
              {
                  // Levels 0 and 1 are Verbose and Debug. Each file rolls daily or at 30 MiB (20
                  // MiB × 3 / 2), with no limit on retained files.
                  fileLogger.MinimumLevel.Verbose()
                      .Filter.ByIncludingOnly(p => (int)p.Level < 2)
                      .WriteTo.File(
                          Path.Combine(serilogWrapperConfiger?.LogDirPath ?? "logs", $"{logPrefix}Verbose.log"),
                          outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{Properties:j}] [{ThreadId},{ThreadName}] {Message:lj}{NewLine}{Exception}",
                          fileSizeLimitBytes: (long)20 * 1024 * 1024 * 3 / 2,
                          rollingInterval: RollingInterval.Day,
                          rollOnFileSizeLimit: true,
                          retainedFileCountLimit: null);
              })
              .WriteTo.Logger(fileLogger =>
              {
                  // Levels 2 and 3: Information and Warning.
                  fileLogger.MinimumLevel.Information()
                      .Filter.ByIncludingOnly(p => (int)p.Level >= 2 && (int)p.Level < 4)
                      .WriteTo.File(
                          Path.Combine(serilogWrapperConfiger?.LogDirPath ?? "logs", $"{logPrefix}logfile.log"),
                          outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{Properties:j}] [{ThreadId},{ThreadName}] {Message:lj}{NewLine}{Exception}",
                          fileSizeLimitBytes: (long)20 * 1024 * 1024 * 3 / 2,
                          rollingInterval: RollingInterval.Day,
                          rollOnFileSizeLimit: true,
                          retainedFileCountLimit: null);
              })
              .WriteTo.Logger(fileLogger =>
              {
                  // Levels 4 and above: Error and Fatal.
                  fileLogger.MinimumLevel.Error()
                      .Filter.ByIncludingOnly(p => (int)p.Level >= 4)
                      .WriteTo.File(
                          Path.Combine(serilogWrapperConfiger?.LogDirPath ?? "logs", $"{logPrefix}error.log"),
                          outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{Properties:j}] [{ThreadId},{ThreadName}] {Message:lj}{NewLine}{Exception}",
                          fileSizeLimitBytes: (long)20 * 1024 * 1024 * 3 / 2,
                          rollingInterval: RollingInterval.Day,
                          rollOnFileSizeLimit: true,
                          retainedFileCountLimit: null);
              });
            if (serilogWrapperConfiger != null)
            {
                // Applied last, so the configurer works on top of all defaults above.
                loggerConfiguration = serilogWrapperConfiger.Config(loggerConfiguration);
            }
            // Also replaces the static Log.Logger, so code logging through Log uses this same
            // configuration.
            Log.Logger = logger = loggerConfiguration.CreateLogger();
        }
        /// <summary>
        /// Ports used when a sensitive URI reports no port; each address or host is registered with
        /// both.
        /// </summary>
        private readonly int[] defaultPorts = new int[] { 80, 1883 };

        public void AddSensitive(string constent)
        {
            try
            {
                // Text that is not an absolute URI makes this throw, and the catch returns without
                // registering anything, not even the text itself.
                Uri uri = new Uri(constent);
                if (IPAddress.TryParse(uri.Host, out IPAddress address))
                {
                    var ports = this.defaultPorts;
                    // Uri.Port is -1 only for schemes with no known default; http reports 80
                    // instead.
                    if (uri.Port != -1)
                    {
                        ports = new int[] { uri.Port };
                    }
                    foreach (int port in ports)
                    {
                        this.sensitive.Add(new IPEndPoint(address.MapToIPv4(), port).ToString());
                        this.sensitive.Add(new IPEndPoint(address.MapToIPv6(), port).ToString());
                    }
                }
                else
                {
                    // Host names are masked bare and with each port, for example "broker.local"
                    // and "broker.local:1883".
                    this.sensitive.Add(uri.Host);
                    var ports = this.defaultPorts;
                    if (uri.Port != -1)
                    {
                        ports = new int[] { uri.Port };
                    }
                    foreach (int port in ports)
                    {
                        this.sensitive.Add($"{uri.Host}:{port}");
                    }
                }
            }
            catch (UriFormatException)
            {
                return;
            }
            // The full original text is masked as well.
            this.sensitive.Add(constent);
        }
        /// <summary>
        /// The group is attached as an event property, which the constructor's filter compares
        /// against filterGroups.
        /// </summary>
        public void Verbose(string message, string group = "DefaultVerbose") => this.logger.ForContext("group", group).Verbose(this.ToSensitive(message));
        public void Debug(string message, string group = "DefaultDebug") => this.logger.ForContext("group", group).Debug(this.ToSensitive(message));
        public void Information(string message, string group = "DefaultInformation") => this.logger.ForContext("group", group).Information(this.ToSensitive(message));
        /// <summary>
        /// Warning defaults to the DefaultInformation group, so it shares that group's filter
        /// level.
        /// </summary>
        public void Warning(string message, string group = "DefaultInformation", Exception exception = null) => this.logger.ForContext("group", group).Warning(this.ToSensitive(message, exception));
        public void Error(string message, Exception exception, string group = "DefaultError") => this.logger.ForContext("group", group).Error(this.ToSensitive(message, exception));
        public void Fatal(string message, Exception exception, string group = "DefaultFatal") => this.logger.ForContext("group", group).Fatal(this.ToSensitive(message, exception));
        /// <summary>
        /// Replaces every occurrence of each registered string with the placeholder; a null message
        /// yields an empty string.
        /// </summary>
        private string ToSensitive(string content)
        {
            StringBuilder stringBuilder = new StringBuilder(content);
            foreach (string item in this.sensitive)
            {
                stringBuilder = stringBuilder.Replace(item, TextUtil.LOG_PLACEHOLDER);
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// The exception is folded into the message text rather than passed to Serilog: each
        /// exception in the inner chain adds its full type name, masked message and masked stack
        /// trace, and a null stack trace gives an empty line.
        /// </summary>
        private string ToSensitive(string content, Exception exception)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.AppendLine(this.ToSensitive(content));
            for (Exception l = exception; l != null; l = l.InnerException)
            {
                stringBuilder.AppendLine($"{l.GetType().FullName}: {this.ToSensitive(l.Message)}");
                stringBuilder.AppendLine(this.ToSensitive(l.StackTrace));
            }
            return stringBuilder.ToString();
        }
    }
}
