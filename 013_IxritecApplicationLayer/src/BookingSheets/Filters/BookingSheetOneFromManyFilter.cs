/*
 * Generic base for filters where one value is picked from a set of available values. The derived
 * class supplies the filter type, an activity test and the action that writes a value into a
 * filter builder. Callers set Value, and ClearValue resets it to default(T). SetFilter applies the
 * action only when a builder is given and the activity test accepts the current Value, and it
 * reports whether the action ran.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.BookingSheets.Filters
{
    public abstract class BookingSheetOneFromManyFilter<T> : BookingSheetFilter
    {
        private readonly BookingSheetFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private readonly Func<BookingSheetDefinitionCollectionFilterBuilder, T, Task> _executeSetFilter;
        protected BookingSheetOneFromManyFilter(
            BookingSheetFilterType filterType,
            IEnumerable<T> availableValues,
            Func<T, bool> getIsActive,
            Func<BookingSheetDefinitionCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }
        public override BookingSheetFilterType Type => _filterType;
        /// <summary>
        /// This is evaluated from the current Value on every read, so setting Value or calling
        /// ClearValue changes it at once.
        /// </summary>
        public override bool IsActive => _getIsActive(Value);

        public T Value { get; set; }

        public IEnumerable<T> AvailableValues => _availableValues;

        public override void ClearValue()
        {
            Value = default(T);
        }
        /// <summary>
        /// Returns false without running the action when the builder is null or the filter is
        /// inactive. For example, after ClearValue the filter is inactive if the test rejects
        /// default(T).
        /// </summary>
        internal override async Task<bool> SetFilter(BookingSheetDefinitionCollectionFilterBuilder filter)
        {
            var wasFilterSet = false;
            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);
                wasFilterSet = true;
            }
            return wasFilterSet;
        }
    }
}
