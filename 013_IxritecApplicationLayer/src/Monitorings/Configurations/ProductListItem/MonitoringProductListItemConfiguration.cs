/*
 * Describes what a monitoring product list item shows. CreateDefault enables flags and image, uses
 * product name as title and external id as subtitle, and is the parser's fallback when the list
 * item XML fails.
 */
using Ixritec.ApplicationLayer.Core.Configurations;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductListItem
{
    public class MonitoringProductListItemConfiguration : ProductListItemConfiguration<MonitoringProductListItemFields>
    {
        internal static MonitoringProductListItemConfiguration CreateDefault()
        {
            var configuration = new MonitoringProductListItemConfiguration()
            {
                Flags = true,
                Image = true,
                Title = MonitoringProductListItemFields.ProductName,
                Subtitle = MonitoringProductListItemFields.ProductExternalId
            };

            return configuration;
        }
    }
}
