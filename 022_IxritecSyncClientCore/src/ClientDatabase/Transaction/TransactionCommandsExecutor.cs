/*
 * Runs a list of transaction commands inside one database transaction. It commits when every
 * command succeeds, and rolls back and rethrows on any exception. Each transaction command gets a
 * database command from the lifetime manager, which the factory wraps in a fresh
 * TransactionDbCommand. The manager's cleanup runs on both the success and the failure path,
 * before the commit or the rollback.
 */
using System.Collections.Generic;
using Ixritec.Sync.DataCommon.Database;

namespace Ixritec.Sync.Client.Core.ClientDatabase.Transaction
{
	public class TransactionCommandsExecutor : ITransactionCommandsExecutor
	{
        private readonly IDbCommandLifetimeManager dbCommandLifetimeManager;
        private readonly ITransactionDbCommandFactory transactionDbCommandFactory;

		public TransactionCommandsExecutor(IDbCommandLifetimeManager dbCommandLifetimeManager, ITransactionDbCommandFactory transactionDbCommandFactory)
		{
		    this.dbCommandLifetimeManager = dbCommandLifetimeManager;
		    this.transactionDbCommandFactory = transactionDbCommandFactory;
		}

		public void Execute(IDatabaseConnection databaseConnection, IEnumerable<ITransactionCommand> transactionCommands)
		{
	        var transaction = databaseConnection.BeginTransaction();
			try
			{
				ExecuteCommands(transaction, transactionCommands);
				transaction.Commit();
			}
			catch
			{
				transaction.Rollback();
				throw;
			}
		}

	    private void ExecuteCommands(DataCommon.Database.Transaction.IDatabaseTransaction transaction, IEnumerable<ITransactionCommand> transactionCommands)
	    {
	        try
	        {
                // Any exception, including one raised while enumerating the sequence, triggers
                // cleanup here and then rollback in Execute.
                foreach (var transactionCommand in transactionCommands)
	            {
                    var dbCommand = dbCommandLifetimeManager.GetDbCommandForTransactionCommand(transactionCommand, transaction);
                    var transactionDbCommand = transactionDbCommandFactory.Create(dbCommand);
                    transactionCommand.Execute(transactionDbCommand);
                }
            }
            catch
	        {
                dbCommandLifetimeManager.CleanupAfterAllTransactionCommandsExecuted();
                throw;
            }
            // Cleanup disposes the last database command before Execute commits.
            dbCommandLifetimeManager.CleanupAfterAllTransactionCommandsExecuted();
	    }
	}
}
