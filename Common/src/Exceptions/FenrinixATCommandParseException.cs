/*
 * Exception type for failures to parse an AT command. It offers the standard constructor set,
 * including the serialization constructor that [Serializable] needs.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixATCommandParseException : Exception
    {
        public FenrinixATCommandParseException()
        {
        }

        public FenrinixATCommandParseException(string message) : base(message)
        {
        }

        public FenrinixATCommandParseException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FenrinixATCommandParseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
