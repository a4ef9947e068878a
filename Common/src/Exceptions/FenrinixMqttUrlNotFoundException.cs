/*
 * Exception for an MQTT URL that cannot be found. Because it derives from KeyNotFoundException,
 * catch blocks for that type handle it too.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixMqttUrlNotFoundException : KeyNotFoundException
    {
        public FenrinixMqttUrlNotFoundException()
        {
        }

        public FenrinixMqttUrlNotFoundException(string message) : base(message)
        {
        }

        public FenrinixMqttUrlNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FenrinixMqttUrlNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
