/*
 * Supplies the logging setup: the relative log path ..\logs, and a Config that returns the given
 * configuration unchanged.
 */
using Common.Abstractions;
using Serilog;
using static Common.Configurations.ConfigLoader;

namespace ServiceCore.Logging
{
  public class SerilogWrapperConfiger : ISerilogWrapperConfiger
  {
    public string LogDirPath => System.IO.Path.Combine("..", "logs");

    public LoggerConfiguration Config(LoggerConfiguration loggerConfiguration)
    {
      return loggerConfiguration;
    }
  }
}
