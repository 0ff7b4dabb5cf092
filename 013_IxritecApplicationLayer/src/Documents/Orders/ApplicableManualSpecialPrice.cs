/*
 * Exposes a manual free-entry special price, wrapping either an existing business-layer special
 * price or a definition plus a factory that creates it on the first SetSpecialPriceAsync call.
 * MinMaxRange is built from whichever source the instance was constructed with, so a range is
 * available before any price is set.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer.Discounts;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class ApplicableManualSpecialPrice : ApplicableManualDiscount
    {
        /// <summary>
        /// Null for definition-only instances until the first set creates it, and SpecialPrice then
        /// reads null.
        /// </summary>
        private BusinessLayer.Documents.Orders.ApplicableManualSpecialPrice _applicableManualSpecialPrice;
        private readonly ManualSpecialPriceDiscountDefinition _discountDefinition;
        private readonly Func<int, Task<BusinessLayer.Documents.Orders.ApplicableManualSpecialPrice>> _createEditableOrderItemAndGetDiscount;

        internal ApplicableManualSpecialPrice(BusinessLayer.Documents.Orders.ApplicableManualSpecialPrice applicableManualSpecialPrice) : base(applicableManualSpecialPrice)
        {
            _applicableManualSpecialPrice = applicableManualSpecialPrice;
            MinMaxRange = new DecimalRange(_applicableManualSpecialPrice.MinMaxRange, false);
        }

        internal ApplicableManualSpecialPrice(ManualSpecialPriceDiscountDefinition discountDefinition, Func<int, Task<BusinessLayer.Documents.Orders.ApplicableManualSpecialPrice>> createEditableOrderItemAndGetDiscount) : base(discountDefinition)
        {
            _discountDefinition = discountDefinition;
            _createEditableOrderItemAndGetDiscount = createEditableOrderItemAndGetDiscount;
            MinMaxRange = new DecimalRange(_discountDefinition.MinMaxRange, false);
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SpecialPrice => _applicableManualSpecialPrice?.SpecialPrice;

        public DecimalRange MinMaxRange { get; private set; }

        public async Task SetSpecialPriceAsync(decimal? specialPrice)
        {
            // Creates the business object at most once and points the base class at it so later
            // base members use it too.
            if (_applicableManualSpecialPrice == null && _createEditableOrderItemAndGetDiscount != null)
            {
                _applicableManualSpecialPrice = await _createEditableOrderItemAndGetDiscount(_discountDefinition.DiscountDefinitionInternalId);
                BlApplicableManualDiscountBl = _applicableManualSpecialPrice;
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                // Only a real change is written and announced; setting the same price, including
                // null over null, raises no OnValuesChanged.
                if (specialPrice != SpecialPrice)
                {
                    _applicableManualSpecialPrice.SpecialPrice = specialPrice;
                    OnValuesChanged();
                }
            });
        }
    }
}
