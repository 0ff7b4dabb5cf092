/*
 * Contract that supplies a database command for each transaction command within a transaction,
 * plus a cleanup call to make after all of them have run.
 */
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataCommon.Database.Transaction;

namespace Ixritec.Sync.Client.Core.ClientDatabase.Transaction
{
    public interface IDbCommandLifetimeManager
    {
        IDatabaseCommand GetDbCommandForTransactionCommand(ITransactionCommand transactionCommand, IDatabaseTransaction transaction);
        void CleanupAfterAllTransactionCommandsExecuted();
    }
}
