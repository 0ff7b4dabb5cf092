/*
 * Wraps an ADO.NET IDbTransaction, forwarding commit and rollback and building commands already
 * enlisted in it.
 */
using System.Data;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataCommon.Database.Transaction;

namespace Ixritec.Sync.CommonImplementations.Database
{
  public class DatabaseTransaction : IDatabaseTransaction
  {
    /// <summary>
    /// CreateCommand goes through this transaction's Connection, so that connection must still be
    /// usable when commands are made.
    /// </summary>
    private readonly IDbTransaction transaction;

    public DatabaseTransaction(IDbTransaction transaction)
    {
      this.transaction = transaction;
    }

    public void Commit()
    {
      transaction.Commit();
    }

    public void Rollback()
    {
      transaction.Rollback();
    }

    public IDatabaseCommand CreateCommand()
    {
      // The command's Transaction is set so that commands created here run within this
      // transaction.
      IDbCommand dbCommand = transaction.Connection.CreateCommand();
      dbCommand.Transaction = transaction;
      // The returned wrapper owns the new command and disposes it in its own Dispose.
      return new DatabaseCommand(dbCommand);
    }
  }
}
