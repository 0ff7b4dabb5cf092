/*
 * Filters tasks by deadline. When a date is set, SetFilter adds a deadline condition to the
 * builder inside the custom task scheduler, using the stored operator after the repository
 * converts it. ClearValue removes the date, which switches the filter off.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Filters;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.BusinessLayer.Tasks;

namespace Ixritec.ApplicationLayer.Tasks.Filters
{
    public class TaskDeadlineFilter : TaskFilter
    {
        private readonly FilterSettingOperatorRepository _repository;

        internal TaskDeadlineFilter()
        {
            Value = new DateFilterValue();
            _repository = new FilterSettingOperatorRepository();
        }

        public override TaskFilterType Type => TaskFilterType.Deadline;
        public DateFilterValue Value { get; private set; }
        /// <summary>
        /// The filter is active only while a date is set; an operator on its own does not activate
        /// it.
        /// </summary>
        public override bool IsActive => Value.Date.HasValue;
        internal override bool HasAvailableItems => true;

        public override void ClearValue()
        {
            Value.Date = null;
        }

        internal override async Task<bool> SetFilter(TaskCollectionFilterBuilder filter)
        {
            var result = false;
            // A null builder or an unset date leaves the builder untouched and returns false.
            if (filter != null && IsActive)
            {
                await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    filter.FilterTasksWithDeadlineSetTo(Value.Date.Value, _repository.TransformComparsionOperatorFromAlToBl(Value.Operator));
                    result = true;
                });
            }
            return result;
        }
    }
}
