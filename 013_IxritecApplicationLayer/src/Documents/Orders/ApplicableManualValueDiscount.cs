/*
 * Exposes a manual free-entry value discount on an existing business-layer discount, showing
 * surcharges as positive numbers while storing them negated.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class ApplicableManualValueDiscount : ApplicableManualDiscount
    {
        private readonly BusinessLayer.Documents.Orders.ApplicableManualValueDiscount _applicableManualValueDiscount;

        internal ApplicableManualValueDiscount(BusinessLayer.Documents.Orders.ApplicableManualValueDiscount applicableManualValueDiscount) : base(applicableManualValueDiscount)
        {
            _applicableManualValueDiscount = applicableManualValueDiscount;
            MinMaxRange = new DecimalRange(_applicableManualValueDiscount.MinMaxRange, false);
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? ValueDiscount => IsSurcharge && _applicableManualValueDiscount.ValueDiscount.HasValue ? Math.Abs(_applicableManualValueDiscount.ValueDiscount.Value) : _applicableManualValueDiscount.ValueDiscount;
        public DecimalRange MinMaxRange { get; private set; }

        public async Task SetValueDiscountAsync(decimal? valueDiscount)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                int sign = 1;
                // Compared with the displayed value, so for a surcharge entering 5 while -5 is
                // stored counts as no change.
                if (valueDiscount != ValueDiscount)
                {
                    // Surcharges are stored negated: entering 5 stores -5, which reads back as 5;
                    // a null input stays null.
                    _applicableManualValueDiscount.ValueDiscount = IsSurcharge ? -valueDiscount * sign : valueDiscount;
                    OnValuesChanged();
                }
            });
        }
    }
}
