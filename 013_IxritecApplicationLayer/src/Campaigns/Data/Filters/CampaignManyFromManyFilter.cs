/*
 * Base for filters where the user picks any number of values out of a fixed set of available ones.
 * A subclass supplies a predicate that says whether the current selection should filter at all,
 * and a delegate that writes the selection into a campaign filter builder. SetFilter runs that
 * delegate only for a non-null builder and an active selection, then records the selection as the
 * baseline that WasChanged compares against. The selection and the baseline are list references,
 * so the baseline is the very list that was applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public abstract class CampaignManyFromManyFilter<T> : CampaignFilter
    {
        private readonly CampaignFilterType _filterType;
        private readonly IEnumerable<T> _availableValues;
        private readonly Func<IEnumerable<T>, bool> _getIsActive;
        private readonly Func<CampaignCollectionFilterBuilder, IEnumerable<T>, Task> _executeSetFilter;
        private List<T> _values;
        private List<T> _oldValues;
        private bool _wasChanged;
        protected CampaignManyFromManyFilter(CampaignFilterType filterType,
            IEnumerable<T> availableValues,
            Func<IEnumerable<T>, bool> getIsActive,
            Func<CampaignCollectionFilterBuilder, IEnumerable<T>, Task> executeSetFilter)
        {
            _filterType = filterType;
            _availableValues = availableValues;
            _getIsActive = getIsActive;
            _executeSetFilter = executeSetFilter;
            // Both fields start as one shared empty list, so WasChanged is false until Values is
            // given a different list.
            _oldValues = _values = new List<T>();
        }
        public override CampaignFilterType Type => _filterType;
        public override bool IsActive => _getIsActive(Values);
        internal override bool HasAvailableItems => _availableValues.Any();
        internal override bool WasChanged
        {
            get
            {
                // Compares as sets, taking the difference from the longer list toward the shorter.
                // For example, old {A, B} and new {A} gives {B}, so true. Old {A, B} and new {B,
                // A} gives nothing, so false, because order is ignored.
                if (_values.Count > _oldValues.Count)
                    return _values.Except(_oldValues).Any();
                else
                    return _oldValues.Except(_values).Any();
            }
        }
        public List<T> Values
        {
            get => _values;
            // The baseline for WasChanged stays the last applied list.
            set
            {
                _values = value;
            }
        }
        public IEnumerable<T> AvailableValues => _availableValues;
        public override void ClearValue()
        {
            Values = new List<T>();
        }
        /// <summary>
        /// Returns true only when the delegate ran. The baseline moves to the current list in every
        /// case, including a null builder or an inactive selection.
        /// </summary>
        internal override async Task<bool> SetFilter(CampaignCollectionFilterBuilder filter)
        {
            bool isFiltering = false;
            if (filter != null && IsActive)
            {
                await _executeSetFilter(filter, Values);
                isFiltering = true;
            }
            // The baseline takes the list reference itself. A new list must be assigned to Values
            // to register a later change, because in-place edits now alter the baseline too.
            _oldValues = _values;
            return isFiltering;
        }
    }
}
