/*
 * Adapts a SQLite transaction to IDbTransaction. Commit and rollback go straight to the inner
 * transaction, and DbConnection returns the wrapping connection passed in at construction rather
 * than the inner one.
 */
namespace DalleZo.Core.Implementations.Android.SQLiteDatabase
{
    using DalleZo.Core.Interfaces.Database;

    public class SQLiteTransaction : IDbTransaction
    {
        private readonly Ixritec.SQLite.SQLiteTransaction _transaction;

        public SQLiteTransaction(SQLiteConnection connection, Ixritec.SQLite.SQLiteTransaction transaction)
        {
            DbConnection = connection;
            _transaction = transaction;
        }

        public IDbConnection DbConnection { get; private set; }

        public void CommitTransaction()
        {
            _transaction.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            _transaction.RollbackTransaction();
        }
    }
}
