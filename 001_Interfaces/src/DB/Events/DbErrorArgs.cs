/*
 * Event data for a SQLite error: the library's error code, a separate integer code and a message,
 * all set once by the constructor.
 */
using System;
using System.Data.SQLite;

namespace Interfaces.DB.Events
{
    public class DbErrorArgs : EventArgs
    {
        public SQLiteErrorCode SQLiteErrorCode { get; private set; }

        public int ErrorCode { get; private set; }

        public string ErrorMessage { get; private set; }

        public DbErrorArgs(SQLiteErrorCode sQLiteErrorCode, int errorCode, string errorMessage)
        {
            this.SQLiteErrorCode = sQLiteErrorCode;
            this.ErrorCode = errorCode;
            this.ErrorMessage = errorMessage;
        }
    }
}
