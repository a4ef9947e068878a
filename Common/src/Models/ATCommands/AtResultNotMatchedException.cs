/*
 * Exception that carries the AT command text and the raw reply when a reply cannot be matched to
 * the command that was sent. Every constructor except the serialization one stores Cmd and
 * RawResult.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Models.ATCommands
{
    [Serializable]
    public class AtResultNotMatchedException : Exception
    {
        public  String      Cmd                 { get; }
        public  String      RawResult           { get; }

        public AtResultNotMatchedException(String cmd, String rawResult)
            : this("The AT command result can not match to the command whitch had sent.",
                   cmd,
                   rawResult)
        {
        }

        public AtResultNotMatchedException(String message, String cmd, String rawResult)
            : base(message)
        {
            Cmd         = cmd;
            RawResult   = rawResult;
        }

        public AtResultNotMatchedException(String message, String cmd, String rawResult, Exception inner)
            : base(message, inner)
        {
            Cmd         = cmd;
            RawResult   = rawResult;
        }

        /// <summary>
        /// Serialization constructor; it does not read Cmd and RawResult from info, so both are
        /// null on an instance created this way.
        /// </summary>
        protected AtResultNotMatchedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
