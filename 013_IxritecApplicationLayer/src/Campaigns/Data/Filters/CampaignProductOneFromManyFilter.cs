/*
 * Single-choice base for product filters, generic over the value type and the builder type. Unlike
 * the campaign variant, the subclass supplies the apply step through the abstract ExecuteFunction
 * property, and it can give a starting value. SetFilter applies the value only for a non-null
 * builder and an active value. It then copies the value into the baseline that WasChanged compares
 * against. The baseline starts at default(T) while the value starts at defaultValue, so a
 * non-default starting value reports WasChanged as true until the first SetFilter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public abstract class CampaignProductOneFromManyFilter<T, TFilterBuilder> : CampaignProductFilter<TFilterBuilder>
    {
        private readonly CampaignProductFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<T, bool> _getIsActive;
        private T _oldValue;
        private T _value;

        /// <summary>
        /// Read on each SetFilter call, so the subclass may return a method group bound to its own
        /// instance state.
        /// </summary>
        public abstract Func<TFilterBuilder, T, Task> ExecuteFunction { get; }

        protected CampaignProductOneFromManyFilter(CampaignProductFilterType filterType,
            IEnumerable<T> availableValues,
            Func<T, bool> getIsActive,
            T defaultValue = default(T))
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _value = defaultValue;
        }
        public override CampaignProductFilterType Type => _filterType;
        public override bool IsActive => _getIsActive(Value);
        internal override bool HasAvailableItems => _availableValues.Any();
        internal override bool WasChanged
        {
            get
            {
                bool isChanged = false;
                // Uses the value's own Equals when it is non-null. Otherwise object.Equals makes
                // null versus null unchanged and null versus a stored value changed.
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
            // Clears to default(T), not to the defaultValue given to the constructor.
            Value = default(T);
        }
        internal override async Task<bool> SetFilter(TFilterBuilder filter)
        {
            bool isFiltering = false;
            if (filter!=null && IsActive)
            {
                await ExecuteFunction(filter, Value);
                isFiltering = true;
            }
            _oldValue = _value;
            return isFiltering;
        }
    }
}
