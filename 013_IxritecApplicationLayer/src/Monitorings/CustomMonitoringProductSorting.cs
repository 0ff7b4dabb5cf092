namespace Ixritec.ApplicationLayer.Monitorings
{
	/// <summary>
	/// A product sorting defined by a custom monitoring extension; it always sorts as CustomSorting.
	/// </summary>
	public class CustomMonitoringProductSorting : IMonitoringProductSorting
	{
		internal CustomMonitoringProductSorting(int sortingInternalId, BusinessLayer.Monitorings.CustomMonitoringProductSorting customMonitoringProductSorting)
		{
			SortingInternalId = sortingInternalId;
			BlCustomMonitoringProductSorting = customMonitoringProductSorting;
		}

		public int SortingInternalId { get; }
		public MonitoringProductSorting SortingType => MonitoringProductSorting.CustomSorting;

		internal BusinessLayer.Monitorings.CustomMonitoringProductSorting BlCustomMonitoringProductSorting { get; }
	}
}
