/*
 * Exception type for operations attempted while the MQTT connection is down. It offers the
 * standard constructors, including the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixMqttNotConnectedException : Exception
    {
        public FenrinixMqttNotConnectedException()
        {
        }

        public FenrinixMqttNotConnectedException(string message) : base(message)
        {
        }

        public FenrinixMqttNotConnectedException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FenrinixMqttNotConnectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
