/*
 * Builds AT command strings and holds parsed replies and reply errors. A subclass of ATCommandInfo
 * supplies CmdText, and ToCmd appends any parameters and, by default, a CR LF terminator.
 * ATCommandResult is a read-only record of one reply. The two exception types carry the sent
 * command and the raw reply for replies that do not match the request or the expected result type.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace UICore.NetATCommands {
    public abstract class ATCommandInfo {

        public abstract string Name { get; }
        public abstract string CmdText { get; }
        /// <summary>
        /// Defaults to true. A subclass overrides it to false to send the command with no line
        /// terminator.
        /// </summary>
        public virtual Boolean NeedCR => true;

        /// <summary>
        /// Writes '=' and then the parameters separated by commas, with a null item written as
        /// NULL. For example, (1, null, "x") gives "=1,NULL,x". A null or empty array appends
        /// nothing, so a bare command gets no '='.
        /// </summary>
        protected virtual StringBuilder FormatParameters(StringBuilder cmd, params object[] @params) {
            if (@params != null && @params.Length > 0) {
                cmd.Append('=');
                for (int i = 0; i < @params.Length; i++) {
                    object p = @params[i];
                    if (p == null) cmd.Append("NULL");
                    else cmd.Append(p.ToString());

                    // Adds a comma only between items, never after the last one.
                    if (i + 1 < @params.Length) cmd.Append(',');
                }
            }
            return cmd;
        }

        /// <summary>
        /// For example, a CmdText of AT+X with the argument 5 yields "AT+X=5\r\n". Calling it with
        /// no arguments yields "AT+X\r\n".
        /// </summary>
        public string ToCmd(params object[] @params) {
            StringBuilder cmd = new StringBuilder();
            cmd.Append(CmdText);
            FormatParameters(cmd, @params);
            // Both appends test NeedCR, so CR and LF are always added together or not at all.
            if (NeedCR) cmd.Append('\r');
            if (NeedCR) cmd.Append('\n');
            return cmd.ToString();
        }
    }
    /// <summary>
    /// Holds one reply, with all values fixed by the constructor.
    /// </summary>
    public class ATCommandResult {
        public ATCommandResult(ATCommandResultType type, string errorMessage, string cmdName, string[] queryResults, string raw) {
            this.Type = type;
            this.ErrorMessage = errorMessage;
            this.CmdName = cmdName;
            this.QueryResults = queryResults;
            this.Raw = raw;
        }
        public ATCommandResultType Type { get; }
        public string ErrorMessage { get; }
        public string CmdName { get; }
        public string[] QueryResults { get; }
        public string Raw { get; }
    }

    /// <summary>
    /// 命令返回结果与请求的命令不是一致的异常.
    /// </summary>
    [Serializable]
    public class AtResultNotMatchedException : Exception {
        public string Cmd { get; }
        public string RawResult { get; }
        public int Length { get; }
        /// <summary>
        /// Supplies a default message and keeps the command, the raw reply and the length for
        /// diagnosis.
        /// </summary>
        public AtResultNotMatchedException(string cmd, string rawResult, int length)
            : this("The AT command result can not match to the command whitch had sent.", cmd, rawResult, length) {
        }
        public AtResultNotMatchedException(string message, string cmd, string rawResult, int length) : base(message) {
            this.Cmd = cmd;
            this.RawResult = rawResult;
            this.Length = length;
        }

        public AtResultNotMatchedException(string message, string cmd, string rawResult, int length, Exception inner) : base(message, inner) {
            this.Cmd = cmd;
            this.RawResult = rawResult;
            this.Length = length;
        }
        protected AtResultNotMatchedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// 命令返回结果与请求的结果类型不一致的异常.
    /// </summary>
    [Serializable]
    public class AtResultTypeMatchException : Exception {
        public string Cmd { get; }
        public string RawResult { get; }
        /// <summary>
        /// Holds the parsed reply whose type did not match, so handlers can inspect it beyond the
        /// raw text.
        /// </summary>
        public ATCommandResult ATCommandResult { get; }
        /// <summary>
        /// Supplies a default message. The other constructors allow a custom message and an inner
        /// exception.
        /// </summary>
        public AtResultTypeMatchException(string cmd, string rawResult, ATCommandResult aTCommandResult)
            : this("The AT command result type match failed.", cmd, rawResult, aTCommandResult) {
        }
        public AtResultTypeMatchException(string message, string cmd, string rawResult, ATCommandResult aTCommandResult) : base(message) {
            this.Cmd = cmd;
            this.RawResult = rawResult;
            this.ATCommandResult = aTCommandResult;
        }

        public AtResultTypeMatchException(string message, string cmd, string rawResult, ATCommandResult aTCommandResult, Exception inner) : base(message, inner) {
            this.Cmd = cmd;
            this.RawResult = rawResult;
            this.ATCommandResult = aTCommandResult;
        }
        protected AtResultTypeMatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
