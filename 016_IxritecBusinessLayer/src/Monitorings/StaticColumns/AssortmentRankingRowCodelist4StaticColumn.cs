/*
 * Gives the base codelist column its codelist id and the row column ARR_CL4, which the base query
 * uses as the codelist key; querying, caching and sorting all happen in the base class.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
	internal class AssortmentRankingRowCodelist4StaticColumn : AssortmentRankingRowCodelistStaticColumn
	{
		// CodelistId = 1543; "AssortmentRankingRow.ARR_CL4"
		#region Constructors

		public AssortmentRankingRowCodelist4StaticColumn(int monitoringId, int monitoringRowId)
			: base(monitoringId, monitoringRowId, 1543, "AssortmentRankingRow.ARR_CL4")
		{
		}

		#endregion

		#region Monitoring Attributes
		public override MonitoringStaticColumnType StaticColumnType
		{
			get { return MonitoringStaticColumnType.AssortmentRankingRowCodelist4; }
		}
		#endregion
	}
}
