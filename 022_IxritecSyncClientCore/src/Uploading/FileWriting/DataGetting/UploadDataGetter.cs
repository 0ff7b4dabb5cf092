using System.Collections.Generic;
using Ixritec.Sync.Client.Core.SyncTablesGetting;
using Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting.StatementBuilding;
using Ixritec.Sync.DataCommon.Database;
using Ixritec.Sync.DataWriting;
using Ixritec.Sync.DataWriting.DataRowConverting;
using Ixritec.Sync.DataWriting.XmlWriting;

namespace Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting
{
	/// <summary>
	/// Holds a statement builder and a row converter for reading changed rows.
	/// </summary>
	public class UploadDataGetter : IUploadDataGetter
	{
		private readonly IDataRowConverter dataRowConverter;
	    private readonly IDataRowsStatementBuilder dataRowsStatementBuilder;

	    public UploadDataGetter(IDataRowsStatementBuilder dataRowsStatementBuilder, IDataRowConverter dataRowConverter)
		{
			this.dataRowsStatementBuilder = dataRowsStatementBuilder;
			this.dataRowConverter = dataRowConverter;
		}

		/// <summary>
		/// Reads the rows the upload table marks with the action of the data type; deleted rows
		/// come from the upload table itself, so its columns describe them.
		/// </summary>
		public IEnumerable<DataRow> Get(IDatabaseConnection databaseConnection, SyncClientTable syncClientTable, DataType dataType)
		{
			var statement = dataRowsStatementBuilder.Build(syncClientTable, dataType);
			var fields = databaseConnection.GetTableSchema(dataType == DataType.Delete ? syncClientTable.UploadTable : syncClientTable.Name);
			return databaseConnection.ExecuteQuery(statement, fields, dataRowConverter.Convert);
		}
	}
}
