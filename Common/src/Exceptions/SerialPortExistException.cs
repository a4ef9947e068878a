/*
 * Exception that uses the given ports string both as its message and as the Ports value.
 */
using System;

namespace Common.Exceptions
{
    [Serializable]
    public class SerialPortExistException : Exception
    {
        private readonly string ports;

        public SerialPortExistException(string ports) : base(ports) => this.ports = ports;

        public string Ports => this.ports;
    }
}
