/*
 * Free-entry value-discount form of the bulk discount: the user sets ValueDiscount, and the base
 * class writes it to every target, as 10 or as -10 for a surcharge.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class BulkUpdateApplicableManualValueDiscount : BulkUpdateApplicableManualDiscount
    {
        private readonly BusinessLayer.Documents.Orders.ApplicableManualValueDiscount _applicableManualValueDiscount;

        internal BulkUpdateApplicableManualValueDiscount(BusinessLayer.Documents.Orders.ApplicableManualValueDiscount applicableManualValueDiscount) : base(applicableManualValueDiscount)
        {
            _applicableManualValueDiscount = applicableManualValueDiscount;
            // Built with false as the second argument, like the special-price form and unlike the
            // percentage form.
            MinMaxRange = new DecimalRange(_applicableManualValueDiscount.MinMaxRange, false);
        }

        public decimal? ValueDiscount { get; set; }

        public DecimalRange MinMaxRange { get; private set; }

        public override bool HasValue
        {
            get { return ValueDiscount.HasValue; }
        }

        internal override void ClearValue()
        {
            ValueDiscount = null;
        }
    }
}
