/*
 * Exception carrying a numeric state and an error text; the public constructor stores both and
 * formats the message as the state in brackets followed by the text.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class RpcInvokeExtensionException : Exception
    {
        readonly int state;
        readonly string errorMessage;
        private RpcInvokeExtensionException()
        {
        }
        private RpcInvokeExtensionException(string message, Exception inner) : base(message, inner)
        {
        }
        /// <summary>
        /// For state 3 and error "busy" the message is "[3]busy".
        /// </summary>
        public RpcInvokeExtensionException(int state, string error) : base($"[{state}]{error}")
        {
            this.state = state;
            this.errorMessage = error;
        }
        /// <summary>
        /// Only the base message is restored here, so State and ErrorMessage read 0 and null after
        /// deserialization.
        /// </summary>
        protected RpcInvokeExtensionException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }

        public int State => state;

        public string ErrorMessage => errorMessage;
    }
}
