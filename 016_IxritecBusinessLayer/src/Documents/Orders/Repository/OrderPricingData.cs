/*
 * Holds the priced totals of a whole order: net, gross and rounded totals, the net total before
 * discounts, and its per-rate VAT totals.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class OrderPricingData
    {
        internal string OrderInternalId { get; set; }
        internal decimal TotalValueWithoutVat { get; set; }
        internal decimal TotalValue { get; set; }
        internal decimal TotalValueWithoutDiscountsAndVat { get; set; }
        internal decimal RoundTotalValue { get; set; }
        internal List<VatTotal> VatTotals { get; set; }
    }
}
