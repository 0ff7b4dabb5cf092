/*
 * Base for filters where one value is chosen from a set of available ones. Subclasses supply the
 * filter type, the choices, a delegate that decides from the current Value whether the filter is
 * active, and a delegate that applies that Value to a task collection filter builder. SetFilter
 * applies it only for a non-null builder and an active filter, and returns whether it did.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks.Filters
{
    using Task = System.Threading.Tasks.Task;
    public abstract class TaskOneFromManyFilter<T> : TaskFilter
    {
        private readonly TaskFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private readonly Func<TaskCollectionFilterBuilder, T, Task> _executeSetFilter;

        protected TaskOneFromManyFilter(
            TaskFilterType filterType,
            IEnumerable<T> availableValues,
            Func<T, bool> getIsActive,
            Func<TaskCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }

        public override TaskFilterType Type
        {
            get { return _filterType; }
        }

        public override bool IsActive
        {
            get { return _getIsActive(Value); }
        }

        public T Value { get; set; }

        public IEnumerable<T> AvailableValues
        {
            get { return _availableValues; }
        }

        /// <summary>
        /// Resets to default(T), which is null for reference and nullable types; whether that
        /// counts as inactive is left to the subclass delegate.
        /// </summary>
        public override void ClearValue()
        {
            Value = default(T);
        }

        internal override async Task<bool> SetFilter(TaskCollectionFilterBuilder filter)
        {
            bool isSet = false;

            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);
                isSet = true;
            }
            return isSet;
        }
    }
}
