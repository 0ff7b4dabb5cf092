/*
 * Base for filters where several values can be picked from a set of available ones. Subclasses
 * supply the filter type, the available values and two delegates: one decides from the selected
 * values whether the filter is active, and one applies the selection to a task collection filter
 * builder. SetFilter calls the apply delegate only when a builder is given and the filter is
 * active, and reports whether it did.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks.Filters
{
    using Task = System.Threading.Tasks.Task;
    public abstract class TaskManyFromManyFilter<T> : TaskFilter
    {
        private readonly TaskFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<IEnumerable<T>, bool> _getIsActive;
        private readonly Func<TaskCollectionFilterBuilder, IEnumerable<T>, Task> _executeSetFilter;

        protected TaskManyFromManyFilter(
            TaskFilterType filterType,
            IEnumerable<T> availableValues,
            Func<IEnumerable<T>, bool> getIsActive,
            Func<TaskCollectionFilterBuilder, IEnumerable<T>, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
            Values = new List<T>();
        }

        public override TaskFilterType Type
        {
            get { return _filterType; }
        }

        public override bool IsActive
        {
            get { return _getIsActive(Values); }
        }

        /// <summary>
        /// Starts as an empty list; ClearValue empties it in place, while the internal setter lets
        /// the assembly swap in another list.
        /// </summary>
        public List<T> Values { get; internal set; }

        public IEnumerable<T> AvailableValues
        {
            get { return _availableValues; }
        }

        public override void ClearValue()
        {
            Values.Clear();
        }

        internal override async Task<bool> SetFilter(TaskCollectionFilterBuilder filter)
        {
            bool isSet = false;

            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Values);
                isSet = true;
            }
            return isSet;
        }
    }
}
