/*
 * A monitoring product sorting option, given by its internal id and its MonitoringProductSorting
 * type.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public interface IMonitoringProductSorting
	{
		int SortingInternalId { get; }
		MonitoringProductSorting SortingType { get; }
	}
}
