/*
 * Pairs a product with the monitoring definition under which it is listed as out of stock.
 */
using BlProduct = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class OutOfStockProduct : Products.Product
    {
        internal OutOfStockProduct(BlProduct product, Monitorings.MonitoringDefinition monitoringDefinition)
            : base(product)
        {
            MonitoringDefinition = monitoringDefinition;
        }

        public Monitorings.MonitoringDefinition MonitoringDefinition { get; private set; }
    }
}
