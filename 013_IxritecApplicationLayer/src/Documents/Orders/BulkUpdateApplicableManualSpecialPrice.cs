/*
 * Free-entry special-price form of the bulk discount: the user sets SpecialPrice, and the base
 * class copies it unchanged to every target, with no surcharge negation.
 */
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class BulkUpdateApplicableManualSpecialPrice : BulkUpdateApplicableManualDiscount
    {
        private readonly BusinessLayer.Documents.Orders.ApplicableManualSpecialPrice _applicableManualSpecialPrice;

        internal BulkUpdateApplicableManualSpecialPrice(BusinessLayer.Documents.Orders.ApplicableManualSpecialPrice applicableManualSpecialPrice) : base(applicableManualSpecialPrice)
        {
            _applicableManualSpecialPrice = applicableManualSpecialPrice;
            // Built with false as the second argument, like the value form and unlike the
            // percentage form.
            MinMaxRange = new DecimalRange(_applicableManualSpecialPrice.MinMaxRange, false);
        }

        public decimal? SpecialPrice { get; set; }

        public DecimalRange MinMaxRange { get; private set; }

        public override bool HasValue
        {
            get { return SpecialPrice.HasValue; }
        }

        internal override void ClearValue()
        {
            SpecialPrice = null;
        }
    }
}
