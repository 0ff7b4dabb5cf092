/*
 * Base for filters that accept several selected values at once. The subclass passes its filter
 * type, the offered values and two delegates; IsActive runs the getIsActive delegate over Values.
 * SetFilter hands the builder and Values to the executeSetFilter delegate only when the builder is
 * non-null and the filter is active, and returns whether it did.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public abstract class CustomerManyFromManyFilter<T> : CustomerFilter
    {
        private readonly CustomerFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<IEnumerable<T>, bool> _getIsActive;
        private readonly Func<CustomerCollectionFilterBuilder, IEnumerable<T>, Task> _executeSetFilter;

        protected CustomerManyFromManyFilter(
            CustomerFilterType filterType,
            IEnumerable<T> availableValues,
            Func<IEnumerable<T>, bool> getIsActive,
            Func<CustomerCollectionFilterBuilder, IEnumerable<T>, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;

            // Values starts as an empty list rather than null, so the delegates and ClearValue can
            // use it before anything is selected.
            Values = new List<T>();
        }

        public override CustomerFilterType Type => _filterType;

        public override bool IsActive => _getIsActive(Values);

        public List<T> Values { get; internal set; }

        public IEnumerable<T> AvailableValues => _availableValues;

        public override void ClearValue()
        {
            // Empties the list in place; anyone holding the same list instance sees it empty too.
            Values.Clear();
        }

        internal override async Task<bool> SetFilter(CustomerCollectionFilterBuilder filter)
        {
            bool result = false;

            if (filter != null && IsActive)
            {
                // The live Values list is passed, not a copy.
                await _executeSetFilter(filter, Values);
                result = true;
            }

            return result;
        }
    }
}
