/*
 * Exception for an MQTT device id that cannot be found. It derives from KeyNotFoundException, so
 * handlers that catch KeyNotFoundException also catch this type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixMqttDevIdNotFoundException : KeyNotFoundException
    {
        public FenrinixMqttDevIdNotFoundException(string message) : base(message)
        {
        }

        public FenrinixMqttDevIdNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public FenrinixMqttDevIdNotFoundException()
        {
        }

        protected FenrinixMqttDevIdNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
