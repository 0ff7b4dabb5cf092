/*
 * Restricted-value discount form of the bulk discount. The user picks ValueDiscount from
 * GetAllowedValuesAsync. The base class writes each target's matching option, found by internal
 * id, into the target's Value property.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class BulkUpdateApplicableManualValueDiscountWithRestrictedValue : BulkUpdateApplicableManualDiscount
    {
        private readonly BusinessLayer.Documents.Orders.ApplicableManualValueDiscountWithRestrictedValue _applicableManualValueDiscountWithRestrictedValue;

        internal BulkUpdateApplicableManualValueDiscountWithRestrictedValue(BusinessLayer.Documents.Orders.ApplicableManualValueDiscountWithRestrictedValue applicableManualValueDiscountWithRestrictedValue) : base(applicableManualValueDiscountWithRestrictedValue)
        {
            _applicableManualValueDiscountWithRestrictedValue = applicableManualValueDiscountWithRestrictedValue;
        }

        /// <summary>
        /// The option's internal id must exist in every target's AllowedValues, or applying throws;
        /// null clears every target's Value.
        /// </summary>
        public ApplicableManualDiscountValueOption ValueDiscount { get; set; }
        
        /// <summary>
        /// Creates new wrappers on every call, built on the custom scheduler and carrying
        /// IsSurcharge. The captured list is only read after the scheduled work has finished.
        /// </summary>
        public async Task<CollectionPresenter<ApplicableManualDiscountValueOption>> GetAllowedValuesAsync()
        {
            List<ApplicableManualDiscountValueOption> allowedValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                allowedValues = _applicableManualValueDiscountWithRestrictedValue.AllowedValues.Select(x => new ApplicableManualDiscountValueOption(x, _applicableManualValueDiscountWithRestrictedValue.IsSurcharge)).ToList();
            });
            return new CollectionPresenter<ApplicableManualDiscountValueOption>(allowedValues);
        }

        public override bool HasValue
        {
            get { return ValueDiscount != null; }
        }

        internal override void ClearValue()
        {
            ValueDiscount = null;
        }
    }
}
