/*
 * Supplies the relative log folder name and passes the Serilog configuration through unchanged,
 * adding no sinks or levels.
 */
using Common.Abstractions;
using Serilog;

namespace UICore.Logging
{
    public class SerilogWrapperConfiger : ISerilogWrapperConfiger
    {
        public string LogDirPath => "logs";

        public LoggerConfiguration Config(LoggerConfiguration loggerConfiguration)
        {
            return loggerConfiguration;
        }
    }
}
