/*
 * Serializable exception carrying a caller-supplied message; only the message constructor is
 * public, so code outside the class cannot attach an inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class DeviceCommunicationException : Exception
    {
        public DeviceCommunicationException(string message)
            : base(message)
        {
        }
        private DeviceCommunicationException(string message, Exception inner)
            : base(message, inner)
        {
        }
        /// <summary>
        /// Used by runtime serialization to rebuild the exception.
        /// </summary>
        protected DeviceCommunicationException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

    }

}
