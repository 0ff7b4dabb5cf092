/*
 * Filters customers by a date-typed general info field, compared with a chosen date through a
 * comparison operator. Value holds the date and the operator, and only a set date makes the filter
 * active. RawValue renders the current state in the serialized setting shape, with the date as
 * invariant text in ExactDateFormat. SetNewValue compares that text with a stored setting and
 * parses stored text back with the same format. SetFilter translates the operator to its
 * business-layer form. It then passes the business-layer definition to the builder on a scheduled
 * task.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Core.Filters;
    using Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions;
    using Ixritec.BusinessLayer.Customers;

    using BlDefinitions = Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;

    public class CustomerGenInfoDateFilter : CustomerFilter
    {
        /// <summary>
        /// Used both to write and to parse dates; changing it would make ParseExact reject settings
        /// written with the old pattern.
        /// </summary>
        private const string ExactDateFormat = "yyyy.MM.dd";

        /// <summary>
        /// Translates the application-layer comparison operator into the business-layer one when
        /// the filter is applied.
        /// </summary>
        private readonly FilterSettingOperatorRepository _repository;

        internal CustomerGenInfoDateFilter(GenInfoOfTypeDateDefinition definition)
        {
            this.Value = new DateFilterValue();
            this._repository = new FilterSettingOperatorRepository();
            this.Definition = definition;
        }

        public GenInfoDefinition Definition { get; private set; }

        public override CustomerFilterType Type => CustomerFilterType.GenInfoDate;

        public DateFilterValue Value { get; private set; }

        /// <summary>
        /// The operator alone never activates the filter; only a date does.
        /// </summary>
        public override bool IsActive => this.Value.Date.HasValue;

        internal SerializedGenInfoFilterSetting RawValue
        {
            get
            {
                return new SerializedGenInfoFilterSetting
                {
                    GenInfoInternalId = this.Definition.GenInfoInternalId,
                    Value =
                        this.Value.Date.HasValue
                            ? this.Value.Date.Value.ToString(ExactDateFormat, CultureInfo.InvariantCulture)
                            : string.Empty,
                    Operator = this.Value.Operator
                };
            }
        }

        internal override bool HasAvailableItems => true;

        public override void ClearValue()
        {
            this.Value.Date = null;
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
                                // The cast relies on the definition being date-typed, which the
                                // constructor's parameter type ensures.
                                filter.FilterCustomersWithGenInfoSetTo(
                                    (BlDefinitions.GenInfoOfTypeDateDefinition)this.Definition.BlGenInfoDefinition,
                                    this.Value.Date.Value,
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
                // The comparison is textual, so the stored string must match the ExactDateFormat
                // rendering exactly to count as unchanged.
                if (actualValue.Operator != setting.Operator || actualValue.Value != setting.Value)
                {
                    var filter = this.Value;

                    // A changed setting is expected to carry an operator; a null Operator throws
                    // InvalidOperationException here.
                    filter.Operator = setting.Operator.Value;
                    filter.Date = !string.IsNullOrWhiteSpace(setting.Value) ? DateTime.ParseExact(setting.Value, ExactDateFormat, CultureInfo.InvariantCulture) : default(DateTime?);

                    this.OnValueChanged();
                }
            }
            else
            {
                // ClearValue resets only the date, so the operator keeps its last value.
                this.ClearValue();
                this.OnValueChanged();
            }
        }
    }
}
