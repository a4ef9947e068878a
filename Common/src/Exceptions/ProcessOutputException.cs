/*
 * Exception reporting an exit code together with standard and error output; both public
 * constructors route through BuildMessage, so the message layout is always the same.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class ProcessOutputException : Exception
    {
        public ProcessOutputException(int exeCode,string output,string errOutput) : base(BuildMessage(exeCode, output, errOutput))
        {
        }

        public ProcessOutputException(int exeCode, string output, string errOutput, Exception inner)
              : base(BuildMessage(exeCode, output, errOutput), inner)
        {
        }
        protected ProcessOutputException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
        /// <summary>
        /// Produces three newline-terminated lines; for exit code 1, output "ok" and empty error
        /// output it gives "Exitcode:1", "Output:ok" and "errOutput:".
        /// </summary>
        private static string BuildMessage(int exeCode, string output, string errOutput) => $"Exitcode:{exeCode}{Environment.NewLine}Output:{output}{Environment.NewLine}errOutput:{errOutput}{Environment.NewLine}";
    }
}
