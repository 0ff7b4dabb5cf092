namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// Journal modes known by SQLite
    /// </summary>
    public enum SQLiteJournalModeEnum
    {
        /// <summary>
        /// At the conclusion of a successful transaction, the journal file is deleted
        /// </summary>
        Delete = 0,
        /// <summary>
        /// At the conclusion of a successful transaction, the journal file is truncated to zero bytes and left in place.  The next
        /// time a transaction is performed the journal file is then truncated.
        /// </summary>
        Persist = 1,
        /// <summary>
        /// Rollback journaling is completely disabled.  However this leaves the database vulnerable to SQLite corruption in case
        /// the process crashes during a transaction or the machine loses power.
        /// </summary>
        Off = 2,
    }
}
