/*
 * Internal view that pairs a business-layer product with the customer's and the wholesaler's order
 * product ids.
 */
using BLProduct = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    internal interface IProductInformationData
    {
        BLProduct BlProduct { get; }

        string CustomerOrderProductId { get; }

        string WholesalerOrderProductId { get; }
    }
}
