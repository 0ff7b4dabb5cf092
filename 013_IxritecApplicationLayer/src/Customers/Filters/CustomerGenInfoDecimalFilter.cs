/*
 * Filters customers by a decimal-typed general info field, compared with a chosen number through a
 * comparison operator. Value holds the number and the operator, and only a set number makes the
 * filter active. RawValue renders the current state as a serialized setting, with the number as
 * invariant-culture text. SetNewValue compares that text with a stored setting and parses stored
 * text back the same way. SetFilter translates the operator to its business-layer form. It then
 * passes the business-layer definition to the builder on a scheduled task.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Filters;
    using Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions;
    using Ixritec.BusinessLayer.Customers;

    using BlDefinitions = Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;

    public class CustomerGenInfoDecimalFilter : CustomerFilter
    {
        /// <summary>
        /// Translates the application-layer comparison operator into the business-layer one when
        /// the filter is applied.
        /// </summary>
        private readonly FilterSettingOperatorRepository _repository;

        internal CustomerGenInfoDecimalFilter(GenInfoOfTypeDecimalDefinition definition)
        {
            this.Value = new GenInfoDecimalFilterValue();
            this._repository = new FilterSettingOperatorRepository();
            this.Definition = definition;
        }

        public GenInfoDefinition Definition { get; private set; }

        public override CustomerFilterType Type => CustomerFilterType.GenInfoDecimal;

        internal SerializedGenInfoFilterSetting RawValue
        {
            get
            {
                // Invariant culture keeps the decimal point as "." and the decimal's scale is
                // preserved, so 12.50m renders as "12.50" and differs textually from a stored
                // "12.5".
                return new SerializedGenInfoFilterSetting
                {
                    GenInfoInternalId = this.Definition.GenInfoInternalId,
                    Value =
                        this.Value.Value.HasValue
                            ? this.Value.Value.Value.ToString(CultureInfo.InvariantCulture)
                            : string.Empty,
                    Operator = this.Value.Operator
                };
            }
        }

        public GenInfoDecimalFilterValue Value { get; private set; }

        /// <summary>
        /// The operator alone never activates the filter; only a number does.
        /// </summary>
        public override bool IsActive => this.Value.Value.HasValue;

        internal override bool HasAvailableItems => true;

        public override void ClearValue()
        {
            this.Value.Value = null;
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
                                // The cast relies on the definition being decimal-typed, which the
                                // constructor's parameter type ensures.
                                filter.FilterCustomersWithGenInfoSetTo(
                                    (BlDefinitions.GenInfoOfTypeDecimalDefinition)this.Definition.BlGenInfoDefinition,
                                    this.Value.Value.Value,
                                    this._repository.TransformComparsionOperatorFromAlToBl(this.Value.Operator));
                                result = true;
                            });
            }

            return result;
        }

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            // Settings are matched by GenInfoInternalId; if several share the id, only the first
            // is used.
            SerializedGenInfoFilterSetting setting = value.GenInfoFilterSettings.FirstOrDefault(x => x.GenInfoInternalId == this.Definition.GenInfoInternalId);
            if (setting != null)
            {
                SerializedGenInfoFilterSetting actualValue = this.RawValue;
                // Because the comparison is on text, a stored "12.5" against a current "12.50"
                // counts as a change and is re-parsed, though the numbers are equal.
                if (actualValue.Operator != setting.Operator || actualValue.Value != setting.Value)
                {
                    var filter = this.Value;

                    // A changed setting is expected to carry an operator; a null Operator throws
                    // InvalidOperationException here.
                    filter.Operator = setting.Operator.Value;
                    // Parsing uses invariant culture to match RawValue; non-numeric text throws
                    // FormatException.
                    filter.Value = !string.IsNullOrWhiteSpace(setting.Value)
                                       ? decimal.Parse(setting.Value, CultureInfo.InvariantCulture)
                                       : default(decimal?);

                    this.OnValueChanged();
                }
            }
            else
            {
                // ClearValue resets only the number, so the operator keeps its last value.
                this.ClearValue();
                this.OnValueChanged();
            }
        }
    }
}
