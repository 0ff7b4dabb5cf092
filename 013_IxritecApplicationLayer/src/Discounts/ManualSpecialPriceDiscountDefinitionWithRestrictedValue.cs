/*
 * Presents a manual special-price discount limited to a set of allowed values. Type and Mode are
 * fixed to SpecialPrice and Manual, and the allowed-values flag reads through.
 * GetAllowedOptionsAsync loads the business-layer allowed values inside scheduled work, wraps each
 * as a ManualDiscountValueOption and returns a fresh collection presenter on every call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Discounts
{
    public class ManualSpecialPriceDiscountDefinitionWithRestrictedValue : DiscountDefinition
    {
        private readonly BusinessLayer.Discounts.ManualSpecialPriceDiscountDefinitionWithRestrictedValue _manualSpecialPriceDiscountDefinitionWithRestrictedValue;

        internal ManualSpecialPriceDiscountDefinitionWithRestrictedValue(BusinessLayer.Discounts.ManualSpecialPriceDiscountDefinitionWithRestrictedValue manualSpecialPriceDiscountDefinitionWithRestrictedValue)
            : base(manualSpecialPriceDiscountDefinitionWithRestrictedValue)
        {
            _manualSpecialPriceDiscountDefinitionWithRestrictedValue = manualSpecialPriceDiscountDefinitionWithRestrictedValue;
        }

        public override Documents.Orders.DiscountType Type => Documents.Orders.DiscountType.SpecialPrice;

        public override bool HasSetOfAllowedValues =>
            _manualSpecialPriceDiscountDefinitionWithRestrictedValue.HasSetOfAllowedValues;

        public override DiscountMode Mode => DiscountMode.Manual;

        public async Task<CollectionPresenter<ManualDiscountValueOption>> GetAllowedOptionsAsync()
        {
            // Stays null if the scheduled work does not assign it, so the awaited result can be
            // null.
            CollectionPresenter<ManualDiscountValueOption> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var allowedValues = _manualSpecialPriceDiscountDefinitionWithRestrictedValue.AllowedValues;
                // LoadItems runs before the loop, so the loop reads the loaded values. An empty
                // set produces an empty presenter.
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
