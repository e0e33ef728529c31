/*
 * Custom exception type with the standard three constructors: empty, message, and message plus an
 * inner exception that keeps the underlying cause.
 */
using System;

namespace Interfaces.Exceptions
{
    public class SqliteCryptoExeption : Exception
    {
        public SqliteCryptoExeption()
        {
        }

        public SqliteCryptoExeption(string message)
            : base(message)
        {
        }

        public SqliteCryptoExeption(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
