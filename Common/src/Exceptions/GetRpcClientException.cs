/*
 * Serializable exception with the usual public constructors (none, a message, or a message plus an
 * inner exception) and the protected constructor used when deserializing.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class GetRpcClientException : Exception
    {
        public GetRpcClientException()
        {
        }

        public GetRpcClientException(string message)
            : base(message)
        {
        }
        public GetRpcClientException(string message, Exception inner)
            : base(message, inner)
        {
        }
        protected GetRpcClientException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
