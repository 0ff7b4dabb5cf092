/*
 * Deletes all rows of one table. The Id includes the table name, so consecutive commands for
 * different tables each get a new database command from the lifetime manager.
 */
using Ixritec.Sync.Client.Core.Uploading.UploadTablesCleaning.Statements;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;

namespace Ixritec.Sync.Client.Core.Uploading.UploadTablesCleaning
{
	public class ClearTableCommand : ITransactionCommand
	{
		private readonly string tableName;

		public ClearTableCommand(string tableName)
		{
			this.tableName = tableName;
		}

		public string Id
		{
			get
			{
				return string.Format("ClearTable_{0}", tableName);
			}
		}

		public void Execute(ITransactionDbCommand transactionDbCommand)
		{
			var statement = string.Format(Statement.DeleteTableContents, tableName);
			transactionDbCommand.ExecuteNonQuery(statement);
		}
	}
}
