/*
 * Presents a manual value discount limited to a set of allowed values. Type and Mode are fixed to
 * ValueDiscount and Manual, and the allowed-values flag reads through. GetAllowedOptionsAsync
 * loads the business-layer allowed values in scheduled work and returns them wrapped as
 * ManualDiscountValueOption items in a new collection presenter each call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Discounts
{
    public class ManualValueDiscountDefinitionWithRestrictedValue : DiscountDefinition
    {
        private readonly BusinessLayer.Discounts.ManualValueDiscountDefinitionWithRestrictedValue _manualValueDiscountDefinitionWithRestrictedValue;

        internal ManualValueDiscountDefinitionWithRestrictedValue(BusinessLayer.Discounts.ManualValueDiscountDefinitionWithRestrictedValue manualValueDiscountDefinitionWithRestrictedValue)
            : base(manualValueDiscountDefinitionWithRestrictedValue)
        {
            _manualValueDiscountDefinitionWithRestrictedValue = manualValueDiscountDefinitionWithRestrictedValue;
        }

        public override Documents.Orders.DiscountType Type => Documents.Orders.DiscountType.ValueDiscount;

        public override bool HasSetOfAllowedValues =>
            _manualValueDiscountDefinitionWithRestrictedValue.HasSetOfAllowedValues;

        public override DiscountMode Mode => DiscountMode.Manual;

        public async Task<CollectionPresenter<ManualDiscountValueOption>> GetAllowedOptionsAsync()
        {
            // Remains null if the scheduled work never assigns it, so callers can receive null.
            CollectionPresenter<ManualDiscountValueOption> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var allowedValues = _manualValueDiscountDefinitionWithRestrictedValue.AllowedValues;
                // LoadItems precedes the loop, so the loop wraps the loaded values. No values
                // gives an empty presenter rather than null.
                allowedValues.LoadItems();

                var options = new List<ManualDiscountValueOption>();
                foreach (var allowedValue in allowedValues)
                {
                    options.Add(new ManualDiscountValueOption(allowedValue));
                }

                result = new CollectionPresenter<ManualDiscountValueOption>(options);
            });

            return result;
        }
    }
}
