/*
 * Base for filters whose value is a list of picks from an available set. The filter type and the
 * available set are fixed at construction. Value starts as an empty list, and ClearValue resets it
 * to an empty list, not null. The filter counts as active only while Value is non-null and
 * non-empty.
 */
namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Filter that handles cases when user can select multiple values from multiple values.
    /// </summary>
    /// <typeparam name="T">Type that represents filter values.</typeparam>
    public abstract class StatisticsFilterManyFromManyFilter<T> : StatisticsFilter
    {
        private readonly StatisticsFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;

        protected StatisticsFilterManyFromManyFilter(StatisticsFilterType filterType, IEnumerable<T> availableValues)
        {
            _filterType = filterType;
            _availableValues = availableValues;

            Value = new List<T>();
        }

        public override StatisticsFilterType Type => _filterType;

        public override bool IsActive => Value != null && Value.Count > 0;

        public List<T> Value { get; set; }

        public IEnumerable<T> AvailableValues => _availableValues;

        internal override bool HasAvailableItems => _availableValues != null && _availableValues.Any();

        public override void ClearValue()
        {
            Value = new List<T>();
        }

        /// <summary>
        /// With null settings, returns false without calling the derived overload. Otherwise the
        /// derived class applies the current list and reports the result.
        /// </summary>
        internal override bool SetFilter(StatisticsFilterSettings settings)
        {
            var result = false;

            if (settings != null)
            {
                result = this.SetFilter(settings, Value);
            }

            return result;
        }

        internal abstract bool SetFilter(StatisticsFilterSettings settings, IEnumerable<T> value);
    }
}
