/*
 * Free-entry percentage form of the bulk discount: the user sets PercentageDiscount, HasValue
 * reports it, and the base class writes it, negated for surcharges, to every target.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class BulkUpdateApplicableManualPercentageDiscount : BulkUpdateApplicableManualDiscount
    {
        private readonly BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscount _applicableManualPercentageDiscount;

        internal BulkUpdateApplicableManualPercentageDiscount(BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscount applicableManualPercentageDiscount) : base(applicableManualPercentageDiscount)
        {
            _applicableManualPercentageDiscount = applicableManualPercentageDiscount;
            // The second argument is true here, but false in the special-price and value forms.
            MinMaxRange = new DecimalRange(_applicableManualPercentageDiscount.MinMaxRange, true);
        }

        /// <summary>
        /// Read by the base class as a number; null after ClearValue and written to the targets as
        /// null.
        /// </summary>
        public decimal? PercentageDiscount { get; set; }

        public DecimalRange MinMaxRange { get; private set; }

        public override bool HasValue
        {
            get { return PercentageDiscount.HasValue; }
        }

        internal override void ClearValue()
        {
            PercentageDiscount = null;
        }
    }
}
