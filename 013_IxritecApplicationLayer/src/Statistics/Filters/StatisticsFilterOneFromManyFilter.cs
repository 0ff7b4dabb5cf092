/*
 * Base for filters holding a single value chosen from an available set. Whether the filter is
 * active comes from the delegate passed in by the derived class, applied to the current Value,
 * which can be default(T) after ClearValue. SetNewValue raises OnValueChanged only when the value
 * actually changes. Assigning Value directly raises nothing.
 */
namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Filter that handles cases when user can select only one value from multiple values
    /// </summary>
    /// <typeparam name="T">Type that represents filter values.</typeparam>
    public abstract class StatisticsFilterOneFromManyFilter<T> : StatisticsFilter
    {
        private readonly StatisticsFilterType _filterType;
        private readonly Func<T, bool> _getIsActive;
        private readonly IEnumerable<T> _availableValues;

        /// <summary>
        /// getIsActive must handle default(T), because ClearValue and an unset Value both pass it
        /// that value.
        /// </summary>
        protected StatisticsFilterOneFromManyFilter(StatisticsFilterType filterType, IEnumerable<T> availableValues, Func<T, bool> getIsActive)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
        }

        public override StatisticsFilterType Type => _filterType;

        public override bool IsActive => _getIsActive(Value);

        public T Value { get; set; }

        public IEnumerable<T> AvailableValues => _availableValues;

        internal override bool HasAvailableItems => _availableValues != null && _availableValues.Any();

        public override void ClearValue()
        {
            Value = default(T);
        }

        internal void SetNewValue(T newValue)
        {
            // This resolves to the static object.Equals, so null against null counts as equal and
            // raises no event. For two non-null values, the current value's Equals override
            // decides.
            if (!Equals(Value, newValue))
            {
                Value = newValue;

                this.OnValueChanged();
            }
        }

        /// <summary>
        /// With null settings, returns false without calling the derived overload. Otherwise the
        /// derived class applies the current single value.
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

        internal abstract bool SetFilter(StatisticsFilterSettings settings, T value);
    }
}
