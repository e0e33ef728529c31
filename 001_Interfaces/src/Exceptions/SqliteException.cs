/*
 * Custom exception with the usual empty, message and message-plus-inner constructors, each passing
 * straight to Exception.
 */
using System;

namespace Interfaces.Exceptions
{
    public class SqliteException : Exception
    {
        public SqliteException()
        {
        }

        public SqliteException(string message)
            : base(message)
        {
        }

        public SqliteException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
