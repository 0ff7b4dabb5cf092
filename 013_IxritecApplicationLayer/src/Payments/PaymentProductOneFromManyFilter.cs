/*
 * Generic payment product filter in which one value of type T is chosen from a supplied list. The
 * subclass passes in the predicate that decides activity and the delegate that writes the value
 * into a filter builder.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Payments;
using Task = System.Threading.Tasks.Task;

namespace Ixritec.ApplicationLayer.Payments
{
    public class PaymentProductOneFromManyFilter<T> : PaymentProductFilter
    {
        protected PaymentProductOneFromManyFilter(PaymentProductFilterType filterType, IEnumerable<T> availableValues, Func<T,bool> getIsActive, Func<IPaymentProductCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }

        public override PaymentProductFilterType Type
        {
            get { return _filterType; }
        }

        public override bool IsActive
        {
            get{return _getIsActive(Value);}
        }

        /// <summary>
        /// Getter-only auto-property with no initializer, so it stays false unless a subclass
        /// overrides it, as PaymentProductCodelistFilter does.
        /// </summary>
        internal override bool HasAvailableItems { get; }

        public T Value { get; set; }
        public IEnumerable<T> AvailableValues => _availableValues;

        public override void ClearValue()
        {
            // Resets to default(T), which is null for reference types; the codelist filter's
            // predicate reads null as inactive.
            Value = default(T);
        }

        internal override async Task<bool> SetFilter(IPaymentProductCollectionFilterBuilder filter)
        {
            var hasFiltered = false;

            // A null builder or an inactive filter skips the delegate and returns false; otherwise
            // the delegate is awaited, then true is returned.
            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);
                hasFiltered = true;
            }

            return hasFiltered;
        }

        private readonly PaymentProductFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private readonly Func<IPaymentProductCollectionFilterBuilder, T, Task> _executeSetFilter;
    }
}
