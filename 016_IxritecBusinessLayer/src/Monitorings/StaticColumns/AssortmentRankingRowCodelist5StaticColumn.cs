/*
 * Gives the base codelist column its codelist id and the row column ARR_CL5, which the base query
 * uses as the codelist key; querying, caching and sorting all happen in the base class.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
	internal class AssortmentRankingRowCodelist5StaticColumn : AssortmentRankingRowCodelistStaticColumn
	{
		// CodelistId = 1544; "AssortmentRankingRow.ARR_CL5"
		#region Constructors

		public AssortmentRankingRowCodelist5StaticColumn(int monitoringId, int monitoringRowId)
			: base(monitoringId, monitoringRowId, 1544, "AssortmentRankingRow.ARR_CL5")
		{
		}

		#endregion

		#region Monitoring Attributes
		public override MonitoringStaticColumnType StaticColumnType
		{
			get { return MonitoringStaticColumnType.AssortmentRankingRowCodelist5; }
		}
		#endregion
	}
}
