/*
 * Filters customers by the answer options chosen for a general info field, serving both
 * many-from-many and one-from-many definitions. Both public constructors funnel into the private
 * one, which hands the base a delegate that captures the definition. Selected options sit in the
 * base's Values and the offered ones in AvailableValues. RawValue lists the selected option values
 * in the order of AvailableValues, so SetNewValue can compare them with a stored list by
 * SequenceEqual. ExecuteSetFilter picks the builder overload from the definition's type.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.GeneralInfo;
    using Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions;
    using Ixritec.BusinessLayer.Customers;

    using BlDefinitions = Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;

    public class CustomerGenInfoManyFromManyFilter : CustomerManyFromManyFilter<GenInfoAnswerOption>
    {
        internal CustomerGenInfoManyFromManyFilter(
            GenInfoOfTypeManyFromManyDefinition definition,
            IEnumerable<GenInfoAnswerOption> availableValues)
            : this((GenInfoDefinition)definition, availableValues)
        {
            this.Definition = definition;
        }

        internal CustomerGenInfoManyFromManyFilter(
            GenInfoOfTypeOneFromManyDefinition definition,
            IEnumerable<GenInfoAnswerOption> availableValues)
            : this((GenInfoDefinition)definition, availableValues)
        {
        }

        private CustomerGenInfoManyFromManyFilter(GenInfoDefinition definition, IEnumerable<GenInfoAnswerOption> availableValues)
            : base(
                CustomerFilterType.GenInfoManyFromMany,
                availableValues,
                GetIsActive,
                (filterBuilder, values) => ExecuteSetFilter(filterBuilder, values, definition))
        {
            this.Definition = definition;
        }

        public GenInfoDefinition Definition { get; private set; }

        internal SerializedGenInfoFilterSetting RawValue
        {
            get
            {
                return new SerializedGenInfoFilterSetting
                {
                    GenInfoInternalId = this.Definition.GenInfoInternalId,
                    Values = TransformValueToString(this.Values, this.AvailableValues)
                };
            }
        }

        /// <summary>
        /// The filter offers nothing to choose when the definition has no answer options.
        /// </summary>
        internal override bool HasAvailableItems => this.AvailableValues.Any();

        public override void ClearValue()
        {
            this.Values.Clear();
        }

        internal override void SetNewValue(SerializedCustomerFilterValue value)
        {
            SerializedGenInfoFilterSetting setting = value.GenInfoFilterSettings.FirstOrDefault(x => x.GenInfoInternalId == this.Definition.GenInfoInternalId);
            if (setting != null)
            {
                // A setting with a single Value is turned into a one-element list, mutating the
                // passed setting so the comparison and loop below handle both forms; if both are
                // null, SequenceEqual below throws ArgumentNullException.
                if (setting.Values == null && setting.Value != null)
                {
                    setting.Values = new List<string>() { setting.Value };
                }

                // The comparison is order-sensitive: with available options A then B, a stored
                // list ["B","A"] differs from RawValue ["A","B"] and reloads the selection.
                if (!this.RawValue.Values.SequenceEqual(setting.Values))
                {
                    this.Values.Clear();
                    foreach (string settingValue in setting.Values)
                    {
                        // Stored strings with no matching available option are dropped, and every
                        // available option sharing a string is added, so duplicates in either list
                        // add repeats.
                        this.Values.AddRange(this.AvailableValues.Where(x => x.Value == settingValue));
                    }

                    this.OnValueChanged();
                }
            }
            else
            {
                this.ClearValue();
                this.OnValueChanged();
            }
        }

        /// <summary>
        /// Iterating possibleAnswers fixes the output order to that of the available options and
        /// omits selected items not among them; Contains uses GenInfoAnswerOption's default
        /// equality comparer.
        /// </summary>
        private static List<string> TransformValueToString(IEnumerable<GenInfoAnswerOption> answers, IEnumerable<GenInfoAnswerOption> possibleAnswers)
        {
            var result = new List<string>();

            foreach (GenInfoAnswerOption possibleAnswer in possibleAnswers)
            {
                if (answers.Contains(possibleAnswer))
                {
                    result.Add(possibleAnswer.Value);
                }
            }

            return result;
        }

        private static async Task ExecuteSetFilter(
            CustomerCollectionFilterBuilder filterBuilder,
            IEnumerable<GenInfoAnswerOption> values,
            GenInfoDefinition definition)
        {
            await
                CustomTaskScheduler.Schedule(
                    () =>
                    {
                        // Only these two definition types are handled; for any other type the
                        // scheduled work adds no condition.
                        if (definition.Type == GenInfoType.ManyFromMany)
                        {
                            // The many-from-many overload receives a materialized list, while the
                            // one-from-many overload receives the lazy projection.
                            filterBuilder.FilterCustomersWithGenInfoSetTo(
                                (BlDefinitions.GenInfoOfTypeManyFromManyDefinition)definition.BlGenInfoDefinition,
                                values.Select(x => x.BlGenInfoAnswerOption).ToList());
                        }
                        else if (definition.Type == GenInfoType.OneFromMany)
                            {
                                filterBuilder.FilterCustomersWithGenInfoSetTo(
                                    (BlDefinitions.GenInfoOfTypeOneFromManyDefinition)definition.BlGenInfoDefinition,
                                    values.Select(x => x.BlGenInfoAnswerOption));
                            }
                    });
        }

        private static bool GetIsActive(IEnumerable<GenInfoAnswerOption> values)
        {
            // An empty selection leaves the filter inactive.
            return values.Any();
        }
    }
}
