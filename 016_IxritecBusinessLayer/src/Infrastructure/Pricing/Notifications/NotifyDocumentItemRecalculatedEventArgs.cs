/*
 * Carries the recalculated values of one document item, or one combo member of an item, to event
 * subscribers. Values are set once in the constructor, and the properties have private setters.
 * The collections are stored as the references given, so a lazy sequence is evaluated by whoever
 * reads it. The Subtotals dictionary can still be changed by anyone who holds it.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications
{
    using System.Collections.Generic;

    using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

    internal class NotifyDocumentItemRecalculatedEventArgs : System.EventArgs
    {
        internal NotifyDocumentItemRecalculatedEventArgs(
            int documentItemId, 
            int? comboMemberId, 
            int? productInternalId, 
            decimal valueWithoutVat, 
            decimal valueWithoutDiscountsAndVat, 
            decimal initialValueWithoutVAT, 
            decimal? vatValue, 
            decimal? vat2Value, 
            decimal? vat3Value, 
            IEnumerable<AppliedDiscount> appliedDiscounts, 
            Dictionary<int, decimal> subtotals, 
            IEnumerable<Discount> availableManualDiscounts)
        {
            this.DocumentItemId = documentItemId;
            // Null when the values belong to the item itself rather than a combo member.
            this.DocumentItemComboMemberId = comboMemberId;
            this.ProductInternalId = productInternalId;
            this.ValueWithoutVat = valueWithoutVat;
            this.ValueWithoutDiscountsAndVat = valueWithoutDiscountsAndVat;
            this.InitialValueWithoutVAT = initialValueWithoutVAT;
            // Each of the three VAT values can be null on its own, matching an item that has no
            // rate of that type.
            this.VatValue = vatValue;
            this.Vat2Value = vat2Value;
            this.Vat3Value = vat3Value;
            this.AppliedDiscounts = appliedDiscounts;
            this.Subtotals = subtotals;
            this.AvailableManualDiscounts = availableManualDiscounts;
        }

        internal int DocumentItemId { get; private set; }

        internal int? DocumentItemComboMemberId { get; private set; }

        internal int? ProductInternalId { get; private set; }

        internal decimal ValueWithoutVat { get; private set; }

        internal decimal ValueWithoutDiscountsAndVat { get; private set; }

        /// <summary>
        /// Stored separately from ValueWithoutDiscountsAndVat; the two are set independently by the
        /// caller.
        /// </summary>
        internal decimal InitialValueWithoutVAT { get; private set; }

        internal decimal? VatValue { get; private set; }

        internal decimal? Vat2Value { get; private set; }

        internal decimal? Vat3Value { get; private set; }

        internal IEnumerable<AppliedDiscount> AppliedDiscounts { get; private set; }

        /// <summary>
        /// The same dictionary instance the caller passed; it is not copied.
        /// </summary>
        internal Dictionary<int, decimal> Subtotals { get; private set; }

        internal IEnumerable<Discount> AvailableManualDiscounts { get; private set; }
    }
}
