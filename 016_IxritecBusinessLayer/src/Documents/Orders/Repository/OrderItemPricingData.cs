/*
 * Holds the priced values of one order row, or of one combo member within a row: net values before
 * and after discounts, up to three VAT sums, five optional subtotals, a discount description and
 * the manual discounts still available.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    internal class OrderItemPricingData
    {
        internal string OrderInternalId { get; set; }
        internal int OrderRowInternalId { get; set; }
        /// <summary>
        /// Null unless the values belong to a combo member of the row.
        /// </summary>
        internal int? OrderRowComboMemberInternalId { get; set; }
        internal decimal? VatSum { get; set; }
        internal decimal? Vat2Sum { get; set; }
        internal decimal? Vat3Sum { get; set; }
        internal decimal ValueWithoutVat { get; set; }
        internal decimal ValueWithoutDiscountsAndVat { get; set; }
        internal decimal InitialValueWithoutVAT { get; set; }
        internal string DisDesc { get; set; }
        internal decimal? Subtotal1 { get; set; }
        internal decimal? Subtotal2 { get; set; }
        internal decimal? Subtotal3 { get; set; }
        internal decimal? Subtotal4 { get; set; }
        internal decimal? Subtotal5 { get; set; }
        internal IEnumerable<Discount> AvailableManualDiscounts { get; set; }
    }
}
