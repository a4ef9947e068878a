/*
 * Exception for an error code reported by a device over MQTT, with the code and description folded
 * into the message text.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixMqttErrorException : Exception
    {
        public FenrinixMqttErrorException()
        {
        }

        /// <summary>
        /// Neither part is stored on its own. For example, code 5 with info "busy" gives the
        /// message "Device Error:[5]busy".
        /// </summary>
        public FenrinixMqttErrorException(long code, string info) : base($"Device Error:[{code}]{info}")
        {

        }

        public FenrinixMqttErrorException(string message, Exception inner) : base(message, inner)
        {
        }

        protected FenrinixMqttErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
