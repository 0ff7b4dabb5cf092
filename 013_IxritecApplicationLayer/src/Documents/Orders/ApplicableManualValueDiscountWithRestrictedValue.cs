/*
 * Exposes a manual value discount picked from a fixed list of options on an existing
 * business-layer discount; unlike the other restricted wrappers it has no definition-only mode and
 * no lazy creation. The selected value and the allowed list are both wrapped as
 * ApplicableManualDiscountValueOption carrying the discount's IsSurcharge flag, with all
 * business-layer access inside CustomTaskScheduler.Schedule.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class ApplicableManualValueDiscountWithRestrictedValue : ApplicableManualDiscount
    {
        private readonly BusinessLayer.Documents.Orders.ApplicableManualValueDiscountWithRestrictedValue _applicableManualValueDiscountWithRestrictedValue;

        internal ApplicableManualValueDiscountWithRestrictedValue(BusinessLayer.Documents.Orders.ApplicableManualValueDiscountWithRestrictedValue applicableManualValueDiscountWithRestrictedValue) : base(applicableManualValueDiscountWithRestrictedValue)
        {
            _applicableManualValueDiscountWithRestrictedValue = applicableManualValueDiscountWithRestrictedValue;
        }

        public async Task<ApplicableManualDiscountValueOption> GetValueAsync()
        {
            ApplicableManualDiscountValueOption result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // No selection gives null rather than an option.
                if (_applicableManualValueDiscountWithRestrictedValue.Value != null)
                {
                    result = new ApplicableManualDiscountValueOption(_applicableManualValueDiscountWithRestrictedValue.Value, _applicableManualValueDiscountWithRestrictedValue.IsSurcharge);
                }
            });

            return result;
        }

        public async Task SetValueAsync(ApplicableManualDiscountValueOption value)
        {
            // Read first so the scheduled block can compare and skip unchanged values.
            var valueOption = await GetValueAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (value != valueOption)
                {
                    // The option's business-layer value is stored as given; no lookup by
                    // InternalId happens here, so the caller's option must already carry it, and
                    // null clears the value.
                    _applicableManualValueDiscountWithRestrictedValue.Value = value?.BlApplicableManualDiscountValueOption;
                    OnValuesChanged();
                }
            });
        }

        public async Task<Core.Presenters.CollectionPresenter<ApplicableManualDiscountValueOption>> GetAllowedValuesAsync()
        {
            System.Collections.Generic.List<ApplicableManualDiscountValueOption> allowedValues = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Each allowed value is wrapped together with the discount's current IsSurcharge
                // flag.
                allowedValues = _applicableManualValueDiscountWithRestrictedValue.AllowedValues.Select(x => new ApplicableManualDiscountValueOption(x, _applicableManualValueDiscountWithRestrictedValue.IsSurcharge)).ToList();
            });

            return new Core.Presenters.CollectionPresenter<ApplicableManualDiscountValueOption>(allowedValues);
        }
    }
}
