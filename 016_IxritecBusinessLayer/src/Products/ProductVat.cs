/*
 * Holds one VAT entry as an internal id, a rate text for display and the numeric rate. Only code
 * inside this assembly can create the entry or change its values.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductVat
    {
        internal ProductVat(int productVatInternalId, string displayRate, decimal rate)
        {
            ProductVatInternalId = productVatInternalId;
            DisplayRate = displayRate;
            Rate = rate;
        }

        public int ProductVatInternalId { get; internal set; }

        public string DisplayRate { get; internal set; }

        public decimal Rate { get; internal set; }
    }
}
