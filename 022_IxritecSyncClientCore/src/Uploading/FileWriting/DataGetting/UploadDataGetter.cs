using Ixritec.Sync.Client.Core.Uploading.FileWriting.DataGetting.StatementBuilding;
using Ixritec.Sync.DataWriting.DataRowConverting;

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
	}
}
