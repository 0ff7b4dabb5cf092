/*
 * Gives the base codelist column its codelist id and the row column ARR_CL2, which the base query
 * uses as the codelist key; querying, caching and sorting all happen in the base class.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
	internal class AssortmentRankingRowCodelist2StaticColumn : AssortmentRankingRowCodelistStaticColumn
	{
		// CodelistId = 1541; "AssortmentRankingRow.ARR_CL2"
		#region Constructors

		public AssortmentRankingRowCodelist2StaticColumn(int monitoringId, int monitoringRowId)
			: base(monitoringId, monitoringRowId, 1541, "AssortmentRankingRow.ARR_CL2")
		{
		}

		#endregion

		#region Monitoring Attributes
		public override MonitoringStaticColumnType StaticColumnType
		{
			get { return MonitoringStaticColumnType.AssortmentRankingRowCodelist2; }
		}
		#endregion
	}
}
