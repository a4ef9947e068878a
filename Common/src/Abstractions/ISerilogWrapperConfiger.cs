using Serilog;

namespace Common.Abstractions
{
    /// <summary>
    /// A program's own log folder and sinks, applied on top of the logger's defaults.
    /// </summary>
    public interface ISerilogWrapperConfiger
    {
        string LogDirPath { get; }
        LoggerConfiguration Config(LoggerConfiguration loggerConfiguration);
    }
}
