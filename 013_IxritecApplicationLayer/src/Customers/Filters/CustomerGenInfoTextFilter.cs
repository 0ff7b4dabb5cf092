/*
 * Filters customers by a text-typed general info field against entered text. Value is publicly
 * settable, starts empty, and makes the filter active only when it holds non-whitespace text.
 * RawValue copies the text unchanged, so SetNewValue can compare a stored setting with it
 * directly. SetFilter passes the text and the business-layer definition to the builder on a
 * scheduled task.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    using System.Linq;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions;
    using Ixritec.BusinessLayer.Customers;

    using BlDefinitions = Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;

    public class CustomerGenInfoTextFilter : CustomerFilter
    {
        internal CustomerGenInfoTextFilter(GenInfoOfTypeTextDefinition definition)
        {
            this.Definition = definition;
            this.Value = string.Empty;
        }

        public GenInfoDefinition Definition { get; private set; }

        public string Value { get; set; }

        public override CustomerFilterType Type => CustomerFilterType.GenInfoText;

        /// <summary>
        /// Whitespace such as "   " counts as no filter, and so does null.
        /// </summary>
        public override bool IsActive => !string.IsNullOrWhiteSpace(this.Value);

        internal SerializedGenInfoFilterSetting RawValue
        {
            get
            {
                return new SerializedGenInfoFilterSetting
                {
                    GenInfoInternalId = this.Definition.GenInfoInternalId,
                    Value = this.Value
                };
            }
        }

        internal override bool HasAvailableItems => true;

        public override void ClearValue()
        {
            this.Value = string.Empty;
        }

        internal override async Task<bool> SetFilter(CustomerCollectionFilterBuilder filter)
        {
            bool result = false;
            if (filter != null && this.IsActive)
            {
                await
                    CustomTaskScheduler.Schedule(
                        () =>
                            {
                                // The cast relies on the definition being text-typed, which the
                                // constructor's parameter type ensures; the text is passed
                                // untrimmed.
                                filter.FilterCustomersWithGenInfoSetTo(
                                    (BlDefinitions.GenInfoOfTypeTextDefinition)this.Definition.BlGenInfoDefinition,
                                    this.Value);
                                result = true;
                            });
            }

            return result;
        }

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            SerializedGenInfoFilterSetting setting = value.GenInfoFilterSettings.FirstOrDefault(x => x.GenInfoInternalId == this.Definition.GenInfoInternalId);
            if (setting != null)
            {

                // Ordinal string comparison: a stored null differs from the empty default, so null
                // is assigned and the filter stays inactive because IsActive tolerates null.
                if (this.RawValue.Value != setting.Value)
                {
                    this.Value = setting.Value;
                    this.OnValueChanged();
                }
            }
            else
            {
                // A missing setting for this field clears the text and always raises the
                // notification.
                this.ClearValue();
                this.OnValueChanged();
            }
        }
    }
}
