/*
 * Gives the base codelist column its codelist id and the row column ARR_CL3, which the base query
 * uses as the codelist key; querying, caching and sorting all happen in the base class.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
	internal class AssortmentRankingRowCodelist3StaticColumn : AssortmentRankingRowCodelistStaticColumn
	{
		// CodelistId = 1542; "AssortmentRankingRow.ARR_CL3"
		#region Constructors

		public AssortmentRankingRowCodelist3StaticColumn(int monitoringId, int monitoringRowId)
			: base(monitoringId, monitoringRowId, 1542, "AssortmentRankingRow.ARR_CL3")
		{
		}

		#endregion

		#region Monitoring Attributes
		public override MonitoringStaticColumnType StaticColumnType
		{
			get { return MonitoringStaticColumnType.AssortmentRankingRowCodelist3; }
		}
		#endregion
	}
}
