/*
 * Exception raised when an AT reply's type check fails. It keeps the command text, the raw reply
 * and the parsed ATCommandResult, and the shortest constructor supplies a fixed message.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Models.ATCommands
{
    [Serializable]
    public class AtResultTypeMatchException : Exception
    {
        public  String              Cmd                 { get; }
        public  String              RawResult           { get; }
        /// <summary>
        /// The parsed result whose type did not match, kept so callers can inspect it.
        /// </summary>
        public  ATCommandResult     ATCommandResult     { get; }

        public AtResultTypeMatchException(String cmd, String rawResult, ATCommandResult aTCommandResult)
            : this("The AT command result type match failed.",
                   cmd,
                   rawResult,
                   aTCommandResult)
        {
        }

        public AtResultTypeMatchException(String message, String cmd, String rawResult, ATCommandResult aTCommandResult)
            : base(message)
        {
            Cmd             = cmd;
            RawResult       = rawResult;
            ATCommandResult = aTCommandResult;
        }

        public AtResultTypeMatchException(String message, String cmd, String rawResult, ATCommandResult aTCommandResult, Exception inner)
            : base(message, inner)
        {
            Cmd             = cmd;
            RawResult       = rawResult;
            ATCommandResult = aTCommandResult;
        }

        /// <summary>
        /// Serialization constructor; it restores none of Cmd, RawResult or ATCommandResult, so all
        /// three are null on an instance created this way.
        /// </summary>
        protected AtResultTypeMatchException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
