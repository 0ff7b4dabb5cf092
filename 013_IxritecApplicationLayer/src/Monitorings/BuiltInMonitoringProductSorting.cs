namespace Ixritec.ApplicationLayer.Monitorings
{
	/// <summary>
	/// A product sorting offered by the application itself, identified by its position in the available sortings.
	/// </summary>
	public class BuiltInMonitoringProductSorting : IMonitoringProductSorting
	{
		internal BuiltInMonitoringProductSorting(int sortingInternalId, MonitoringProductSorting sortingType)
		{
			SortingInternalId = sortingInternalId;
			SortingType = sortingType;
		}

		public int SortingInternalId { get; }
		public MonitoringProductSorting SortingType { get; }
	}
}
