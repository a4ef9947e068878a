/*
 * Exception type for failures to parse the result text of an AT command. It offers the standard
 * constructor set, including the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixATCommandResultParseException : Exception
    {
        public FenrinixATCommandResultParseException()
        {
        }

        public FenrinixATCommandResultParseException(string message) : base(message)
        {
        }

        public FenrinixATCommandResultParseException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FenrinixATCommandResultParseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
