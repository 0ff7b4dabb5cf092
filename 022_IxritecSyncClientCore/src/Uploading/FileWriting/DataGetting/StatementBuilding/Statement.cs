/*
 * In the insert and update templates, {0} is the data table, {1} the upload table and {2} the key
 * join. In the delete template, {0} lists the key columns and {1} is the upload table.
 */
namespace Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting.StatementBuilding
{
	public class Statement
	{
		public const string SelectInsertedRowsOfTable = @"
SELECT {0}.*
FROM {0}
     INNER JOIN {1} ON
	        ACTION = 'I' AND {2}";

		public const string SelectUpdatedRowsOfTable = @"
SELECT {0}.*
FROM {0}
     INNER JOIN {1} ON
	        ACTION = 'U' AND {2}";

		public const string SelectDeletedRowsOfTable = @"
SELECT {0}
FROM {1}
WHERE ACTION = 'D'";
	}
}
