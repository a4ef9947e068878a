/*
 * Exception for a server-side API error that carries the raw response content next to the message,
 * so that text stays available to handlers.
 */
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixApiServerException : Exception
    {
        private readonly string content;

        public FenrinixApiServerException()
        {
        }

        public FenrinixApiServerException(string message, string content) : base(message)
        {
            this.content = content;
        }

        public FenrinixApiServerException(string message, string content, Exception inner) : base(message, inner)
        {
            this.content = content;
        }

        /// <summary>
        /// Content is not read from info here, so it is null on an instance built through this
        /// constructor.
        /// </summary>
        protected FenrinixApiServerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string Content => content;
    }
}
