/*
 * Filters customers by a yes/no general info field as a three-state choice, using the
 * one-from-many base with true and false as the two options. The filter delegate is a lambda that
 * captures the constructor's definition parameter, because the static ExecuteSetFilter has no
 * instance to read it from. RawValue renders the choice as lowercase text without an operator.
 * SetNewValue compares that text with a stored setting and parses it back to a nullable bool.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions;
    using Ixritec.BusinessLayer.Customers;

    using BlDefinitions = Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;

    public class CustomerGenInfoLogicalFilter : CustomerOneFromManyFilter<bool?>
    {
        internal CustomerGenInfoLogicalFilter(GenInfoOfTypeLogicalDefinition definition)
            : base(
                CustomerFilterType.GenInfoLogical,
                new List<bool?> { true, false },
                GetIsActive,
                (filterBuilder, value) => ExecuteSetFilter(filterBuilder, value, definition))
        {
            this.Definition = definition;
        }

        public GenInfoDefinition Definition { get; private set; }

        internal override bool HasAvailableItems => true;

        internal SerializedGenInfoFilterSetting RawValue
        {
            get
            {
                return new SerializedGenInfoFilterSetting
                {
                    GenInfoInternalId = this.Definition.GenInfoInternalId,
                    Value = this.Value.HasValue ? this.Value.Value.ToString().ToLower() : string.Empty
                };
            }
        }

        public override void ClearValue()
        {
            this.Value = null;
        }

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            SerializedGenInfoFilterSetting setting = value.GenInfoFilterSettings.FirstOrDefault(x => x.GenInfoInternalId == this.Definition.GenInfoInternalId);
            if (setting != null)
            {
                // Comparison is case-sensitive, so a stored "True" differs from "true" and is
                // re-parsed; bool.Parse accepts either case.
                if (this.RawValue.Value != setting.Value)
                {
                    this.Value = !string.IsNullOrWhiteSpace(setting.Value)
                                     ? bool.Parse(setting.Value)
                                     : default(bool?);
                    // Text other than true or false makes bool.Parse throw FormatException before
                    // this notification.
                    this.OnValueChanged();
                }
            }
            else
            {
                this.ClearValue();
                this.OnValueChanged();
            }
        }

        private static async Task ExecuteSetFilter(
            CustomerCollectionFilterBuilder filterBuilder,
            bool? value,
            GenInfoOfTypeLogicalDefinition definition)
        {
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        // value.Value throws for null; GetIsActive reports null as inactive.
                        filterBuilder.FilterCustomersWithGenInfoSetTo(
                            (BlDefinitions.GenInfoOfTypeLogicalDefinition)definition.BlGenInfoDefinition,
                            value.Value);
                    });
        }

        private static bool GetIsActive(bool? value)
        {
            return value.HasValue;
        }
    }
}
