/*
 * Defines three exception types: FatalException with an optional inner exception, HandlerException
 * carrying only a message, and UnrecognizedException with no message of its own.
 */
using System;

namespace Correct.Medium.Domain
{
    public class FatalException : Exception
    {
        public FatalException(string message)
            : base(message)
        { }

        public FatalException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    public class HandlerException : Exception
    {
        public HandlerException(string message)
            : base(message)
        { }
    }

    public class UnrecognizedException : Exception
    {
        public UnrecognizedException()
            : base()
        { }
    }
}
