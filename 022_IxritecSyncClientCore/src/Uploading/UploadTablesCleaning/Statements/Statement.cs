/*
 * In DeleteTableContents, {0} takes the table name; the update affects every SyncTable row.
 */
namespace Ixritec.Sync.Client.Core.Uploading.UploadTablesCleaning.Statements
{
	public class Statement
	{
		public const string DeleteTableContents = "DELETE FROM {0}";
		public const string UpdateSyncTablesChanges = "UPDATE SyncTable SET ST_CHANGED = 0;";
	}
}
