/*
 * Exposes a manual percentage discount whose value must be picked from a fixed list of options. It
 * wraps either an existing business-layer discount, or only its definition plus a factory, in
 * which case the business object is created on the first SetPercentageDiscountAsync call and later
 * reads come from it instead of the definition. Business-layer access runs inside
 * CustomTaskScheduler.Schedule; each result is captured into a local and returned after the
 * scheduled work is awaited. Real changes raise OnValuesChanged from the base class.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Discounts;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class ApplicableManualPercentageDiscountWithRestrictedValue : ApplicableManualDiscount
    {
        /// <summary>
        /// Null until a business-layer discount exists; not readonly because
        /// SetPercentageDiscountAsync fills it in for definition-only instances.
        /// </summary>
        private BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscountWithRestrictedValue _applicableManualPercentageDiscountWithRestrictedValue;
        /// <summary>
        /// Set only by the definition constructor; it supplies the id passed to the factory and the
        /// allowed values listed before the business object exists.
        /// </summary>
        private readonly ManualPercentageDiscountDefinitionWithRestrictedValue _discountDefinition;
        /// <summary>
        /// Takes the definition's internal id, creates an editable order item and returns its
        /// discount; null when an existing discount is wrapped.
        /// </summary>
        private readonly Func<int, Task<BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscountWithRestrictedValue>> _createEditableOrderItemAndGetDiscount;

        internal ApplicableManualPercentageDiscountWithRestrictedValue(BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscountWithRestrictedValue applicableManualPercentageDiscountWithRestrictedValue) : base(applicableManualPercentageDiscountWithRestrictedValue)
        {
            _applicableManualPercentageDiscountWithRestrictedValue = applicableManualPercentageDiscountWithRestrictedValue;
        }

        internal ApplicableManualPercentageDiscountWithRestrictedValue(ManualPercentageDiscountDefinitionWithRestrictedValue discountDefinition, Func<int, Task<BusinessLayer.Documents.Orders.ApplicableManualPercentageDiscountWithRestrictedValue>> createEditableOrderItemAndGetDiscount) : base(discountDefinition)
        {
            _discountDefinition = discountDefinition;
            _createEditableOrderItemAndGetDiscount = createEditableOrderItemAndGetDiscount;
        }

        public async Task<ApplicableManualDiscountValueOption> GetPercentageDiscountAsync()
        {
            // Stays null when no business object exists yet or no percentage is selected, so
            // callers get null rather than an empty option.
            ApplicableManualDiscountValueOption result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_applicableManualPercentageDiscountWithRestrictedValue?.PercentageDiscount != null)
                {
                    result = new ApplicableManualDiscountValueOption(_applicableManualPercentageDiscountWithRestrictedValue.PercentageDiscount, _applicableManualPercentageDiscountWithRestrictedValue.IsSurcharge);
                }
            });

            return result;
        }

        public async Task SetPercentageDiscountAsync(ApplicableManualDiscountValueOption percentageDiscount)
        {
            var applicableValueOption = percentageDiscount;

            // The business object is created at most once, since the field is non-null afterwards;
            // the base class reference is updated too so its members act on the new object.
            if (_applicableManualPercentageDiscountWithRestrictedValue == null && _createEditableOrderItemAndGetDiscount != null)
            {
                _applicableManualPercentageDiscountWithRestrictedValue = await _createEditableOrderItemAndGetDiscount(_discountDefinition.DiscountDefinitionInternalId);
                BlApplicableManualDiscountBl = _applicableManualPercentageDiscountWithRestrictedValue;
            }

            // Options built from the definition carry no business-layer option, so it is resolved
            // here by matching InternalId against the new object's allowed values; First throws if
            // none has that id.
            if (_applicableManualPercentageDiscountWithRestrictedValue != null && applicableValueOption != null && applicableValueOption.BlApplicableManualDiscountValueOption == null)
            {
                applicableValueOption.BlApplicableManualDiscountValueOption = _applicableManualPercentageDiscountWithRestrictedValue.AllowedValues.First(x => x.ManualDiscountValueOptionInternalId == percentageDiscount.InternalId);
            }

            // Read before the scheduled block, so the comparison below sees the value in effect
            // before this call; only a differing value is written and announced.
            var perDiscountValueOption = await GetPercentageDiscountAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (percentageDiscount != perDiscountValueOption)
                {
                    // applicableValueOption is the same reference as percentageDiscount, so
                    // passing null clears the selection.
                    _applicableManualPercentageDiscountWithRestrictedValue.PercentageDiscount = applicableValueOption?.BlApplicableManualDiscountValueOption;
                    OnValuesChanged();
                }
            });
        }

        public async Task<Core.Presenters.CollectionPresenter<ApplicableManualDiscountValueOption>> GetAllowedValuesAsync()
        {
            System.Collections.Generic.List<ApplicableManualDiscountValueOption> allowedValues = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_applicableManualPercentageDiscountWithRestrictedValue != null)
                {
                    var isSurcharge = _applicableManualPercentageDiscountWithRestrictedValue.IsSurcharge;
                    allowedValues = _applicableManualPercentageDiscountWithRestrictedValue.AllowedValues
                        .Select(x => new ApplicableManualDiscountValueOption(x, isSurcharge))
                        .ToList();
                }
                else
                {
                    var isSurcharge = _discountDefinition.IsSurcharge;
                    // The definition's allowed values are loaded before they are enumerated; the
                    // business-object branch does no such load.
                    _discountDefinition.AllowedValues.LoadItems();
                    allowedValues = _discountDefinition.AllowedValues
                        .Select(x => new ApplicableManualDiscountValueOption(x, isSurcharge))
                        .ToList();
                }
            });

            return new Core.Presenters.CollectionPresenter<ApplicableManualDiscountValueOption>(allowedValues);
        }
    }
}
