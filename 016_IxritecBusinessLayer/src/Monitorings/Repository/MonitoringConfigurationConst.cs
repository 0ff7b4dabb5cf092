/*
 * Holds the string keys used to look up monitoring configuration entries: the section name plus
 * the entries for custom parameters, calculations and product sorting.
 */
namespace Ixritec.BusinessLayer.Monitorings.Repository
{
	internal class MonitoringConfigurationConst
	{
		internal const string ConfigName = "Monitoring";
		internal const string CustomParameter = "CustomParameter";
		internal const string CustomMonitoringCalculations = "CustomMonitoringCalculations";
		internal const string CustomProductSortingItems = "CustomProductSortingItems";
		internal const string CustomSorting = "CustomSorting";
      internal const string MonitoringProductSorting = "MonitoringProductSorting";
	}
}
