using System;

namespace Common.Abstractions
{
    /// <summary>
    /// The program's logger; sensitive addresses added here are masked in every message.
    /// </summary>
    public interface ISimpleLogger
    {
        void AddSensitive(string constent);
        void Verbose(string message, string group = "DefaultVerbose");
        void Debug(string message, string group = "DefaultDebug");
        void Information(string message, string group = "DefaultInformation");
        void Warning(string message, string group = "DefaultInformation", Exception exception = null);
        void Error(string message, Exception exception, string group = "DefaultError");
        void Fatal(string message, Exception exception, string group = "DefaultFatal");
    }
}
