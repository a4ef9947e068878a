/*
 * Serializable exception whose only public constructor builds its message by prefixing the given
 * name with a fixed tag.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class DBOperationsTimeoutException : Exception
    {
        private DBOperationsTimeoutException()
        {
        }
        /// <summary>
        /// A null name gives just the tag, since string concatenation treats null as empty.
        /// </summary>
        public DBOperationsTimeoutException(string name) : base("DBOperationsTimeout:" + name)
        {
        }
        private DBOperationsTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }
        protected DBOperationsTimeoutException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
