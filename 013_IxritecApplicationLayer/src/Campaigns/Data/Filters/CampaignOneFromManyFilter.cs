/*
 * Base for filters where the user picks at most one value out of a fixed set of available ones.
 * The subclass passes in a predicate on the chosen value and a delegate that applies it to a
 * campaign filter builder. SetFilter applies the value when the builder is non-null and the
 * predicate holds, and in every case stores the value as the baseline for WasChanged. The baseline
 * starts as default(T), so any non-default value chosen before the first SetFilter counts as a
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public abstract class CampaignOneFromManyFilter<T> : CampaignFilter
    {
        private readonly CampaignFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private readonly Func<CampaignCollectionFilterBuilder, T, Task> _executeSetFilter;
        private T _oldValue;
        private T _value;
        protected CampaignOneFromManyFilter(CampaignFilterType filterType,
            IEnumerable<T> availableValues,
            Func<T, bool> getIsActive,
            Func<CampaignCollectionFilterBuilder, T, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
        }
        public override CampaignFilterType Type => _filterType;
        public override bool IsActive => _getIsActive(Value);
        internal override bool HasAvailableItems => _availableValues.Any();
        internal override bool WasChanged
        {
            get 
            {
                bool isChanged = false;
                // A non-null current value is compared with its own Equals, so overrides in T
                // decide equality. A null current value falls to object.Equals: null against null
                // gives false, and null against a stored value gives true.
                if (_value != null && !_value.Equals(_oldValue))
                    isChanged = true;
                else
                    isChanged = !object.Equals(_value, _oldValue);

                return isChanged;
            }
        }
        public T Value
        {
            get => _value;
            set
            {
                _value = value;
            }
        }

        public IEnumerable<T> AvailableValues => _availableValues;
        public override void ClearValue()
        {
            // The cleared value is compared against the last applied one for WasChanged.
            Value = default(T);
        }
        /// <summary>
        /// Returns whether the delegate was awaited. Callers can use this to tell an applied filter
        /// from one that was skipped.
        /// </summary>
        internal override async Task<bool> SetFilter(CampaignCollectionFilterBuilder filter)
        {
            bool isFiltering = false;
            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Value);
                isFiltering = true;
            }
            // Updating the baseline even when nothing was applied makes a cleared or inactive
            // value stop reporting a change once SetFilter has run.
            _oldValue = _value;
            return isFiltering;
        }
    }
}
