/*
 * Carries a document's recalculated totals to event subscribers. Values are set once in the
 * constructor. The VAT list is kept as the reference given, so changes to it, or to the VatTotal
 * objects inside it, are seen through this event argument.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications
{
    using System.Collections.Generic;

    using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;

    internal class NotifyDocumentRecalculatedEventArgs : System.EventArgs
    {
        internal NotifyDocumentRecalculatedEventArgs(
            string documentId, 
            decimal totalValueWithoutVat, 
            decimal totalValueWithoutDiscountsAndVat, 
            decimal totalValue, 
            decimal centRoundingValue, 
            List<VatTotal> vatTotals)
        {
            this.DocumentId = documentId;
            this.TotalValueWithoutVat = totalValueWithoutVat;
            this.TotalValueWithoutDiscountsAndVat = totalValueWithoutDiscountsAndVat;
            this.TotalValue = totalValue;
            this.CentRoundingValue = centRoundingValue;
            this.VatTotals = vatTotals;
        }

        internal string DocumentId { get; private set; }

        internal decimal TotalValueWithoutVat { get; private set; }

        internal decimal TotalValueWithoutDiscountsAndVat { get; private set; }

        internal decimal TotalValue { get; private set; }

        internal decimal CentRoundingValue { get; private set; }

        /// <summary>
        /// The list reference passed in, not a copy.
        /// </summary>
        internal List<VatTotal> VatTotals { get; private set; }
    }
}
