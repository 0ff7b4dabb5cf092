/*
 * Exposes a manual special price chosen from a fixed list of options, following the same pattern
 * as the restricted percentage discount. It wraps an existing business-layer discount, or a
 * definition and a factory that creates the discount on the first SetSpecialPriceAsync call. Reads
 * return null until a business object exists, while GetAllowedValuesAsync falls back to the
 * definition's options in that state. Business-layer access runs inside
 * CustomTaskScheduler.Schedule and values are handed back through captured locals.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Discounts;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class ApplicableManualSpecialPriceWithRestrictedValue : ApplicableManualDiscount
    {
        /// <summary>
        /// Null until a business-layer discount exists; filled in lazily for definition-only
        /// instances.
        /// </summary>
        private BusinessLayer.Documents.Orders.ApplicableManualSpecialPriceWithRestrictedValue _applicableManualSpecialPriceWithRestrictedValue;
        private readonly ManualSpecialPriceDiscountDefinitionWithRestrictedValue _discountDefinition;
        /// <summary>
        /// Takes the definition's internal id and returns the discount of a newly created editable
        /// order item; null when an existing discount is wrapped.
        /// </summary>
        private readonly Func<int, Task<BusinessLayer.Documents.Orders.ApplicableManualSpecialPriceWithRestrictedValue>> _createEditableOrderItemAndGetDiscount;

        internal ApplicableManualSpecialPriceWithRestrictedValue(BusinessLayer.Documents.Orders.ApplicableManualSpecialPriceWithRestrictedValue applicableManualSpecialPriceWithRestrictedValue) : base(applicableManualSpecialPriceWithRestrictedValue)
        {
            _applicableManualSpecialPriceWithRestrictedValue = applicableManualSpecialPriceWithRestrictedValue;
        }

        internal ApplicableManualSpecialPriceWithRestrictedValue(ManualSpecialPriceDiscountDefinitionWithRestrictedValue discountDefinition, Func<int, Task<BusinessLayer.Documents.Orders.ApplicableManualSpecialPriceWithRestrictedValue>> createEditableOrderItemAndGetDiscount) : base(discountDefinition)
        {
            _discountDefinition = discountDefinition;
            _createEditableOrderItemAndGetDiscount = createEditableOrderItemAndGetDiscount;
        }

        public async Task<ApplicableManualDiscountValueOption> GetSpecialPriceAsync()
        {
            ApplicableManualDiscountValueOption result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The null-conditional covers both a not-yet-created object and an unselected
                // price; both give a null result.
                if (_applicableManualSpecialPriceWithRestrictedValue?.SpecialPrice != null)
                {
                    result = new ApplicableManualDiscountValueOption(_applicableManualSpecialPriceWithRestrictedValue.SpecialPrice, _applicableManualSpecialPriceWithRestrictedValue.IsSurcharge);
                }
            });

            return result;
        }

        public async Task SetSpecialPriceAsync(ApplicableManualDiscountValueOption specialPrice)
        {
            var applicableValueOption = specialPrice;

            if (_applicableManualSpecialPriceWithRestrictedValue == null && _createEditableOrderItemAndGetDiscount != null)
            {
                // Happens at most once; the base class is pointed at the new object on the next
                // line so its members use it too.
                _applicableManualSpecialPriceWithRestrictedValue = await _createEditableOrderItemAndGetDiscount(_discountDefinition.DiscountDefinitionInternalId);
                BlApplicableManualDiscountBl = _applicableManualSpecialPriceWithRestrictedValue;
            }

            // Options from the definition lack a business-layer option, so it is looked up by
            // InternalId among the allowed values; First throws if no allowed value matches.
            if (_applicableManualSpecialPriceWithRestrictedValue != null && applicableValueOption != null && applicableValueOption.BlApplicableManualDiscountValueOption == null)
            {
                applicableValueOption.BlApplicableManualDiscountValueOption = _applicableManualSpecialPriceWithRestrictedValue.AllowedValues.First(x => x.ManualDiscountValueOptionInternalId == specialPrice.InternalId);
            }

            // The current value is read first so the scheduled block can skip writing and
            // notifying when nothing changes.
            var specialPriceOption = await GetSpecialPriceAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (specialPrice != specialPriceOption)
                {
                    // specialPrice is the same instance as applicableValueOption, so the option
                    // resolved above is what gets stored, and null clears the price.
                    _applicableManualSpecialPriceWithRestrictedValue.SpecialPrice = specialPrice?.BlApplicableManualDiscountValueOption;
                    OnValuesChanged();
                }
            });
        }

        public async Task<Core.Presenters.CollectionPresenter<ApplicableManualDiscountValueOption>> GetAllowedValuesAsync()
        {
            System.Collections.Generic.List<ApplicableManualDiscountValueOption> allowedValues = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_applicableManualSpecialPriceWithRestrictedValue != null)
                {
                    var isSurcharge = _applicableManualSpecialPriceWithRestrictedValue.IsSurcharge;
                    allowedValues = _applicableManualSpecialPriceWithRestrictedValue.AllowedValues
                        .Select(x => new ApplicableManualDiscountValueOption(x, isSurcharge))
                        .ToList();
                }
                else
                {
                    var isSurcharge = _discountDefinition.IsSurcharge;
                    // The definition's allowed values are loaded before enumeration; the
                    // business-object branch reads them directly.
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
