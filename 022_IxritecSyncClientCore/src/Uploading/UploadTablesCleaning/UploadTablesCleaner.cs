/*
 * Lists the commands that clear uploaded changes: one ClearTableCommand per upload table in
 * database order, followed by one ClearSyncTableChangesCommand. With no tables to upload, only the
 * flag reset remains. The upload package creator passes the list to the executor, which runs it in
 * one transaction.
 */
using System.Collections.Generic;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.Client.Core.ClientDatabase.Transaction;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;

namespace Ixritec.Sync.Client.Core.Uploading.UploadTablesCleaning
{
	public class UploadTablesCleaner : IUploadTablesCleaner
	{
		private readonly ISyncTablesGetter syncTablesGetter;

		public UploadTablesCleaner(ISyncTablesGetter syncTablesGetter)
		{
			this.syncTablesGetter = syncTablesGetter;
		}

		public IEnumerable<ITransactionCommand> GetTransactionCommands(IDatabaseConnection databaseConnection)
		{
			var transactionCommands = new List<ITransactionCommand>();
			var syncClientTables = syncTablesGetter.GetSyncTablesToUpload(databaseConnection, TableOrder.DatabaseOrder);
			foreach (var syncClientTable in syncClientTables)
			{
				transactionCommands.Add(new ClearTableCommand(syncClientTable.UploadTable));
			}
			transactionCommands.Add(new ClearSyncTableChangesCommand());
			return transactionCommands;
		}
	}
}
