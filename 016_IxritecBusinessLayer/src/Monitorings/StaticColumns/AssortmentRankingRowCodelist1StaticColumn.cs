/*
 * Gives the base codelist column its codelist id and the row column ARR_CL1, which the base query
 * uses as the codelist key; querying, caching and sorting all happen in the base class.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
	internal class AssortmentRankingRowCodelist1StaticColumn : AssortmentRankingRowCodelistStaticColumn
	{
		// CodelistId = 1540; "AssortmentRankingRow.ARR_CL1"
		#region Constructors

		public AssortmentRankingRowCodelist1StaticColumn(int monitoringId, int monitoringRowId)
			: base(monitoringId, monitoringRowId, 1540, "AssortmentRankingRow.ARR_CL1")
		{
		}

		#endregion

		#region Monitoring Attributes
		public override MonitoringStaticColumnType StaticColumnType
		{
			get { return MonitoringStaticColumnType.AssortmentRankingRowCodelist1; }
		}
		#endregion
	}
}
