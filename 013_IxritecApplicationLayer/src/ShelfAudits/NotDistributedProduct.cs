/*
 * Pairs a product with the monitoring definition under which it is listed as not distributed.
 */
using BlProduct = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class NotDistributedProduct : Products.Product
    {
        internal NotDistributedProduct(BlProduct product, Monitorings.MonitoringDefinition monitoringDefinition)
            : base(product)
        {
            MonitoringDefinition = monitoringDefinition;
        }

        public Monitorings.MonitoringDefinition MonitoringDefinition { get; private set; }
    }
}
