/*
 * Restricted-value percentage form of the bulk discount. GetAllowedValuesAsync lists the options,
 * and the user picks one into PercentageDiscount. The base class then finds the option with the
 * same internal id in each target's allowed values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class BulkUpdateApplicableManualPercentageDiscountWithRestrictedValue : BulkUpdateApplicableManualDiscount
    {
        private readonly BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscountWithRestrictedValue _applicableManualPercentageDiscountWithRestrictedValue;

        internal BulkUpdateApplicableManualPercentageDiscountWithRestrictedValue(BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscountWithRestrictedValue applicableManualPercentageDiscountWithRestrictedValue)
            : base(applicableManualPercentageDiscountWithRestrictedValue)
        {
            _applicableManualPercentageDiscountWithRestrictedValue = applicableManualPercentageDiscountWithRestrictedValue;
        }

        /// <summary>
        /// Must carry an option internal id present in every target's AllowedValues, or applying
        /// throws; choosing from GetAllowedValuesAsync meets this for the primary discount.
        /// </summary>
        public ApplicableManualDiscountValueOption PercentageDiscount { get; set; }

        /// <summary>
        /// Builds fresh wrappers on each call inside the scheduled work, each given the discount's
        /// IsSurcharge flag. The captured list is read only after the await, so it is filled by
        /// then.
        /// </summary>
        public async Task<CollectionPresenter<ApplicableManualDiscountValueOption>> GetAllowedValuesAsync()
        {
            List<ApplicableManualDiscountValueOption> allowedValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                allowedValues = _applicableManualPercentageDiscountWithRestrictedValue.AllowedValues.Select(x => new ApplicableManualDiscountValueOption(x, _applicableManualPercentageDiscountWithRestrictedValue.IsSurcharge)).ToList();
            });
            return new CollectionPresenter<ApplicableManualDiscountValueOption>(allowedValues);
        }

        public override bool HasValue
        {
            // Null is the only "no value" state, since an option object rather than a number is
            // stored.
            get { return PercentageDiscount != null; }
        }

        internal override void ClearValue()
        {
            PercentageDiscount = null;
        }
    }
}
