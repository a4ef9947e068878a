/*
 * Exception type for MQTT payloads that fail to deserialize. It offers the standard constructor
 * set, including the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixMqttMessageDeserializeException : Exception
    {
        public FenrinixMqttMessageDeserializeException()
        {
        }

        public FenrinixMqttMessageDeserializeException(string message) : base(message)
        {
        }

        public FenrinixMqttMessageDeserializeException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FenrinixMqttMessageDeserializeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
