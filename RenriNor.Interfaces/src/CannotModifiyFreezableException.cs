/*
 * Declares an exception type whose four constructors add no state or logic of their own and pass
 * their arguments unchanged to the matching base Exception constructors.
 */
using System;
using System.Runtime.Serialization;
using System.Security;

namespace RenriNor.Interfaces
{
    public class CannotModifiyFreezableException : Exception
    {
        public CannotModifiyFreezableException()
        {
        }

        public CannotModifiyFreezableException(string message) : base(message)
        {
        }

        public CannotModifiyFreezableException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The protected serialization constructor rebuilds the exception's base state from
        /// SerializationInfo during deserialization.
        /// </summary>
        [SecuritySafeCritical]
        protected CannotModifiyFreezableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
