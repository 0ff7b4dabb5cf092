/*
 * Gives the base codelist column its codelist id and the row column ARR_CL6, which the base query
 * uses as the codelist key; querying, caching and sorting all happen in the base class.
 */
namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
	internal class AssortmentRankingRowCodelist6StaticColumn : AssortmentRankingRowCodelistStaticColumn
	{
		// CodelistId = 1545; "AssortmentRankingRow.ARR_CL6"
		#region Constructors

		public AssortmentRankingRowCodelist6StaticColumn(int monitoringId, int monitoringRowId)
			: base(monitoringId, monitoringRowId, 1545, "AssortmentRankingRow.ARR_CL6")
		{
		}

		#endregion

		#region Monitoring Attributes
		public override MonitoringStaticColumnType StaticColumnType
		{
			get { return MonitoringStaticColumnType.AssortmentRankingRowCodelist6; }
		}
		#endregion
	}
}
