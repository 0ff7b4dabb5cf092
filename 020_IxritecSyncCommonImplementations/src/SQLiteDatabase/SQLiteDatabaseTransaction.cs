/*
 * Starts a SQLite transaction as soon as it is constructed and forwards commit and rollback to it.
 * CreateCommand builds commands on the same connection, wrapped as SQLiteDatabaseCommand, whose
 * execution takes the shared Lock.
 */
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataCommon.Database.Transaction;
using Ixritec.SQLite;

namespace Ixritec.Sync.CommonImplementations.SQLiteDatabase
{
  public class SQLiteDatabaseTransaction : IDatabaseTransaction
  {
    private readonly SQLiteConnection sqLiteConnection;
    /// <summary>
    /// Begun in the constructor, so creating this object already starts the transaction; there is
    /// no separate begin step.
    /// </summary>
    private readonly SQLiteTransaction sqLiteTransaction;

    public SQLiteDatabaseTransaction(SQLiteConnection sqLiteConnection)
    {
      this.sqLiteConnection = sqLiteConnection;
      sqLiteTransaction = sqLiteConnection.BeginTransaction();
    }

    public void Commit()
    {
      sqLiteTransaction.CommitTransaction();
    }

    public void Rollback()
    {
      sqLiteTransaction.RollbackTransaction();
    }

    public IDatabaseCommand CreateCommand()
    {
      // Unlike DatabaseTransaction, this code assigns no transaction to the command; it only
      // creates the command on the connection the transaction was begun on.
      SQLiteCommand dbCommand = sqLiteConnection.CreateCommand();
      return new SQLiteDatabaseCommand(dbCommand);
    }
  }
}
