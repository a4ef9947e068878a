/*
 * Exception for an AT error that keeps the ATCommandResult it came from, so handlers can inspect
 * it through the ATCommandResult property.
 */
using Common.Models.ATCommands;
using System;
using System.Runtime.Serialization;

namespace Common.Exceptions
{
    [Serializable]
    public class FenrinixATErrorException : Exception
    {
        private readonly ATCommandResult aTCommandResult;

        public FenrinixATErrorException()
        {
        }

        public FenrinixATErrorException(string message, ATCommandResult aTCommandResult) : base(message)
        {
            this.aTCommandResult = aTCommandResult;
        }

        public FenrinixATErrorException(string message, ATCommandResult aTCommandResult, Exception inner) : base(message, inner)
        {
            this.aTCommandResult = aTCommandResult;
        }

        /// <summary>
        /// This constructor does not read the result from info, so an instance built this way has a
        /// null ATCommandResult.
        /// </summary>
        protected FenrinixATErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ATCommandResult ATCommandResult => aTCommandResult;
    }
}
