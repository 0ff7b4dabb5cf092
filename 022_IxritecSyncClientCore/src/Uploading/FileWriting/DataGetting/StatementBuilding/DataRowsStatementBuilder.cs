/*
 * Builds the SELECT that reads a table's changed rows for one data type. Inserted and updated rows
 * come from the data table, joined to its upload table on the action code and on every primary
 * key. Deleted rows are read as primary key values from the upload table alone. Any other data
 * type returns null.
 */
using System.Linq;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.DataWriting.XmlWriting;

namespace Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting.StatementBuilding
{
	public class DataRowsStatementBuilder : IDataRowsStatementBuilder
	{
		public string Build(SyncClientTable syncClientTable, DataType dataType)
		{
			string result = null;
			if (dataType == DataType.Insert || dataType == DataType.Update)
			{
				// Keys Id and Line on table T with upload table U give "T.Id = U.Id AND T.Line =
				// U.Line".
				var joinConditions = syncClientTable.PrimaryKeys
				    .Select(x => string.Format("{0}.{1} = {2}.{1}", syncClientTable.Name, x, syncClientTable.UploadTable));
				var joinCondition = string.Join(" AND ", joinConditions);

				const string SelectInsertedRowsOfTable = @"
SELECT {0}.*
FROM {0}
     INNER JOIN {1} ON
	        ACTION = 'I' AND {2}";

				const string SelectUpdatedRowsOfTable = @"
SELECT {0}.*
FROM {0}
     INNER JOIN {1} ON
	        ACTION = 'U' AND {2}";

				result = string.Format(dataType == DataType.Insert
					? SelectInsertedRowsOfTable
					: SelectUpdatedRowsOfTable,
					syncClientTable.Name,
					syncClientTable.UploadTable,
					joinCondition);
			}
			else if (dataType == DataType.Delete)
			{
				var primaryKeys = string.Join(", ", syncClientTable.PrimaryKeys);
				const string SelectDeletedRowsOfTable = @"
SELECT {0}
FROM {1}
WHERE ACTION = 'D'";

				result = string.Format(SelectDeletedRowsOfTable,
					primaryKeys,
					syncClientTable.UploadTable);
			}
			return result;
		}
	}
}
