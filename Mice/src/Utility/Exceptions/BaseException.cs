/*
 * Base exception type that passes an optional message and inner exception straight to Exception.
 */
using System;

namespace Mice.Utility.Exceptions
{
    class BaseException : Exception
    {
        public BaseException() { }
        public BaseException(String message)
            : base(message)
        { }

        public BaseException(String message, Exception inner)
            : base(message, inner)
        { }
    }
}
