/*
 * Base for filters with one selected value out of several. The subclass passes its filter type,
 * the offered values and two delegates; IsActive runs getIsActive on Value. SetFilter calls
 * executeSetFilter with the builder and Value only when the builder is non-null and the filter is
 * active, and returns whether it did.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public abstract class CustomerOneFromManyFilter<T> : CustomerFilter
    {
        private readonly CustomerFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private readonly Func<CustomerCollectionFilterBuilder, T, Task> _executeSetFilter;

        protected CustomerOneFromManyFilter(
            CustomerFilterType filterType, 
            IEnumerable<T> availableValues,
            Func<T, bool> getIsActive,
            Func<CustomerCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }

        public override CustomerFilterType Type => _filterType;

        public override bool IsActive => _getIsActive(Value);

        /// <summary>
        /// Setting Value here raises no change event; derived SetNewValue methods call
        /// OnValueChanged themselves.
        /// </summary>
        public T Value { get; set; }

        public IEnumerable<T> AvailableValues => _availableValues;

        public override void ClearValue()
        {
            // default(T) is null for nullable and reference types, such as the
            // LastVisitFilterOption? of CustomerLastVisitFilter, whose GetIsActive treats null as
            // inactive.
            Value = default;
        }

        internal override async Task<bool> SetFilter(CustomerCollectionFilterBuilder filter)
        {
            bool result = false;

            if (filter != null && IsActive)
            {
                // Derived delegates rely on this guard, for example by reading value.Value without
                // a null check.
                await _executeSetFilter(filter, Value);
                result = true;
            }

            return result;
        }
    }
}
