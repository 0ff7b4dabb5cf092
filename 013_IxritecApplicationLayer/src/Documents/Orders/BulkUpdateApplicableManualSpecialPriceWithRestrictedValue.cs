/*
 * Restricted-value special-price form of the bulk discount. The user picks SpecialPrice from
 * GetAllowedValuesAsync. The base class copies that pick to each target as the target's own option
 * with the same internal id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class BulkUpdateApplicableManualSpecialPriceWithRestrictedValue : BulkUpdateApplicableManualDiscount
    {
        private readonly BusinessLayer.Documents.Orders.ApplicableManualSpecialPriceWithRestrictedValue _applicableManualSpecialPriceWithRestrictedValue;

        internal BulkUpdateApplicableManualSpecialPriceWithRestrictedValue(BusinessLayer.Documents.Orders.ApplicableManualSpecialPriceWithRestrictedValue applicableManualSpecialPriceWithRestrictedValue) : base(applicableManualSpecialPriceWithRestrictedValue)
        {
            _applicableManualSpecialPriceWithRestrictedValue = applicableManualSpecialPriceWithRestrictedValue;
        }

        /// <summary>
        /// The option's internal id must exist in every target's AllowedValues, or applying throws;
        /// null clears the targets.
        /// </summary>
        public ApplicableManualDiscountValueOption SpecialPrice { get; set; }

        /// <summary>
        /// Returns new wrappers on each call, built on the custom scheduler with the discount's
        /// IsSurcharge flag. The list is assigned inside the scheduled work and read after it
        /// completes.
        /// </summary>
        public async Task<CollectionPresenter<ApplicableManualDiscountValueOption>> GetAllowedValuesAsync()
        {
            List<ApplicableManualDiscountValueOption> allowedValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                allowedValues = _applicableManualSpecialPriceWithRestrictedValue.AllowedValues.Select(x => new ApplicableManualDiscountValueOption(x, _applicableManualSpecialPriceWithRestrictedValue.IsSurcharge)).ToList();
            });
            return new CollectionPresenter<ApplicableManualDiscountValueOption>(allowedValues);
        }

        public override bool HasValue
        {
            get { return SpecialPrice != null; }
        }

        internal override void ClearValue()
        {
            SpecialPrice = null;
        }
    }
}
