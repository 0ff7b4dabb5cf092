/*
 * Names the two product fields, name and external id, of monitoring list items.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductListItem
{
	public enum MonitoringProductListItemFields
	{
		ProductName,
		ProductExternalId,
	}
}
