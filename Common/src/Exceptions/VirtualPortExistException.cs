/*
 * Exception for a name that already exists, with the message built as the name followed by " has
 * already been created."; only the single-argument constructor stores ComName, and the others
 * leave it null.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{

    [Serializable]
    public class VirtualPortExistException : Exception
    {
        private readonly string comName;

        public string ComName => comName;

        public VirtualPortExistException(string comName) : base(comName + " has already been created.")
        {
            this.comName = comName;
        }
        private VirtualPortExistException(string comName, string message)
            : base(message)
        {
        }
        public VirtualPortExistException(string comName, string message, Exception inner)
            : base(message, inner)
        {
        }
        protected VirtualPortExistException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
