/*
 * Resets the change flag of every SyncTable row. Its constant Id lets consecutive instances share
 * one database command in the lifetime manager.
 */
using Ixritec.Sync.Client.Core.Uploading.UploadTablesCleaning.Statements;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;

namespace Ixritec.Sync.Client.Core.Uploading.UploadTablesCleaning
{
	public class ClearSyncTableChangesCommand : ITransactionCommand
	{
		private readonly string tableName;

		public string Id
		{
			get
			{
				return "ClearSyncTableChangesCommand";
			}
		}

		public void Execute(ITransactionDbCommand transactionDbCommand)
		{
			transactionDbCommand.ExecuteNonQuery(Statement.UpdateSyncTablesChanges);
		}
	}
}
