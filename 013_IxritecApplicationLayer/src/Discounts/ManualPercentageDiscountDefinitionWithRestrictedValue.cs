/*
 * Presents a manual percentage discount limited to a set of allowed values. Type and Mode are
 * fixed to PercentageDiscount and Manual, and the allowed-values flag reads through to the
 * business-layer definition. GetAllowedOptionsAsync loads the allowed values inside scheduled work
 * and wraps each one as a ManualDiscountValueOption in a new collection presenter on every call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Discounts
{
    public class ManualPercentageDiscountDefinitionWithRestrictedValue : DiscountDefinition
    {
        private readonly BusinessLayer.Discounts.ManualPercentageDiscountDefinitionWithRestrictedValue _manualPercentageDiscountDefinitionWithRestrictedValue;

        internal ManualPercentageDiscountDefinitionWithRestrictedValue(BusinessLayer.Discounts.ManualPercentageDiscountDefinitionWithRestrictedValue manualPercentageDiscountDefinitionWithRestrictedValue)
            : base(manualPercentageDiscountDefinitionWithRestrictedValue)
        {
            _manualPercentageDiscountDefinitionWithRestrictedValue = manualPercentageDiscountDefinitionWithRestrictedValue;
        }

        public override Documents.Orders.DiscountType Type => Documents.Orders.DiscountType.PercentageDiscount;

        public override bool HasSetOfAllowedValues =>
            _manualPercentageDiscountDefinitionWithRestrictedValue.HasSetOfAllowedValues;

        public override DiscountMode Mode => DiscountMode.Manual;

        public async Task<CollectionPresenter<ManualDiscountValueOption>> GetAllowedOptionsAsync()
        {
            // Stays null if the scheduled work does not assign it, so callers may receive null
            // instead of a presenter.
            CollectionPresenter<ManualDiscountValueOption> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var allowedValues = _manualPercentageDiscountDefinitionWithRestrictedValue.AllowedValues;
                // LoadItems is called before the loop reads the collection. An empty set of
                // allowed values yields an empty presenter, not null.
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
