/*
 * Exception type for when no result matching an AT command can be found. It offers the standard
 * constructors, including one for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixATCommandResultNotFoundException : Exception
    {
        public FenrinixATCommandResultNotFoundException()
        {
        }

        public FenrinixATCommandResultNotFoundException(string message) : base(message)
        {
        }

        public FenrinixATCommandResultNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FenrinixATCommandResultNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
