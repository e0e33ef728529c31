using System;
using System.Data.SQLite;

namespace Garvifen.Terminal.Modules.Helper
{
    /// <summary>
    /// Ends a transaction only while it is still open: one already committed or rolled back has no
    /// connection and is left alone.
    /// </summary>
    internal static class TransactionExtensions
    {
        /// <summary>
        /// A failed commit is rolled back, and rethrown when rethrow is true.
        /// </summary>
        public static void CheckAndCommit(this SQLiteTransaction transaction, bool rethrow = false)
        {
            if (transaction?.Connection == null)
                return;

            try
            {
                transaction.Commit();
            }
            catch (Exception ex)
            {
                TerminalDbLayer.Logger.Error(ex.Message, ex);
                if (transaction.Connection != null)
                    transaction.Rollback();
                if (rethrow)
                    throw;
            }
        }

        public static void CheckAndRollback(this SQLiteTransaction transaction, bool rethrow = false)
        {
            if (transaction?.Connection == null)
                return;

            try
            {
                transaction.Rollback();
            }
            catch (Exception ex)
            {
                TerminalDbLayer.Logger.Error(ex.Message, ex);
                if (rethrow)
                    throw;
            }
        }
    }
}
