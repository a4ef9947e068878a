/*
 * Exception type for cloud API failures. The DeviceManager polling-status method lists it among
 * the exceptions it can throw.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixApiException : Exception
    {
        public FenrinixApiException()
        {
        }

        public FenrinixApiException(string message) : base(message)
        {
        }

        public FenrinixApiException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FenrinixApiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
