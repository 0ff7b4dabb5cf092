/*
 * Groups the final compensations of one compensation type and keeps two running totals over them:
 * the summed value and the summed paid item count. Totals are added up once per compensation as it
 * joins. They are rebuilt from all compensations whenever any member raises ValueChanged or
 * PaidItemCountChanged, and the group re-raises its own events only for totals that changed. A
 * separate actual list, built by SetActualCompensations from compensation ids, narrows what Count
 * and GetCompensations expose. Totals, lookups and disposal use the full list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Payments
{
    public class EditablePaymentCompensationTypeGroup
    {
        private readonly CodelistItem _compensationType;
        /// <summary>
        /// The list passed to the constructor is kept, not copied, so AddBookingSheetOrder also
        /// appends to the caller's list.
        /// </summary>
        private readonly List<EditablePaymentFinalCompensation> _allCompensations;
        /// <summary>
        /// Stays null until SetActualCompensations runs; Count and GetCompensations read it.
        /// </summary>
        private System.Collections.Generic.List<EditablePaymentFinalCompensation> _actualCompensations;
        /// <summary>
        /// Null until some member reports a value, so a group whose compensations all lack a value
        /// has a null total rather than 0.
        /// </summary>
        private decimal? _value;
        private int _paidItemCount;

        internal
        EditablePaymentCompensationTypeGroup (
            CodelistItem compensationType,
            List<EditablePaymentFinalCompensation> compensations)
        {
            _compensationType = compensationType;
            _allCompensations = compensations;

            foreach (var editablePaymentFinalCompensation in _allCompensations)
            {
                CalculatePaidCount(editablePaymentFinalCompensation);
                HookCompensationPaymentItemEvent(editablePaymentFinalCompensation);
            }
        }

        /// <summary>
        /// Adds one compensation to the running totals. Values null, 5 and 3 give 8, and paid
        /// counts 1, 0 and 2 give 3.
        /// </summary>
        private
        void CalculatePaidCount(EditablePaymentFinalCompensation editablePaymentFinalCompensation)
        {
            if(!_value.HasValue && editablePaymentFinalCompensation.Value.HasValue)
            {
                _value = 0;
            }
            
            if (editablePaymentFinalCompensation.Value.HasValue)
            {
                _value = _value + editablePaymentFinalCompensation.Value.Value;
            }

            _paidItemCount += editablePaymentFinalCompensation.PaidItemCount;
        }

        private
        void HookCompensationPaymentItemEvent (EditablePaymentFinalCompensation editablePaymentFinalCompensation)
        {
            // Both member events go to the same handler, which recomputes both totals.
            editablePaymentFinalCompensation.PaidItemCountChanged += HandleValueChanged;
            editablePaymentFinalCompensation.ValueChanged += HandleValueChanged;
        }

        public event EventHandler ValueChanged;
        public event EventHandler PaidItemCountChanged;

        public int PaidItemCount
        {
            get { return _paidItemCount; }
        }

        public decimal? Value
        {
            get { return _value; }
        }

        public int Count
        {
            get { return _actualCompensations.Count; }
        }

        public CodelistItem CompensationType
        {
            get { return _compensationType; }
        }

        /// <summary>
        /// Filters the full list, not the actual list, on a positive paid item count, and wraps the
        /// result in a new list.
        /// </summary>
        public CollectionPresenter<EditablePaymentFinalCompensation>
        GetOnlyPaidCompensations()
        {
            return new CollectionPresenter<
                EditablePaymentFinalCompensation> (
                    _allCompensations
                        .Where(
                            editablePaymentFinalCompensation =>
                                editablePaymentFinalCompensation.PaidItemCount > 0)
                        .ToList());
        }

        public List<EditablePaymentFinalCompensation> GetCompensations()
        {
            return _actualCompensations;
        }

        internal List<EditablePaymentFinalCompensation> GetAllCompensations()
        {
            return _allCompensations;
        }

        internal
        void InternalDispose()
        {
            if(_allCompensations!=null)
            {
                foreach (var editablePaymentFinalCompensation in _allCompensations)
                {
                    editablePaymentFinalCompensation.PaidItemCountChanged -= HandleValueChanged;
                    editablePaymentFinalCompensation.ValueChanged -= HandleValueChanged;
                    editablePaymentFinalCompensation.InternalDispose();
                }
            }
        }

        /// <summary>
        /// Membership is decided by CompensationInternalId, not by object identity, so a different
        /// instance with the same id counts as contained.
        /// </summary>
        internal bool ContainsCompensation(EditablePaymentFinalCompensation compensation)
        {
            return _allCompensations.Any(x => x.FinalCompensation.BlFinalCompensation
                .CompensationInternalId == compensation.FinalCompensation.BlFinalCompensation
                .CompensationInternalId);
        }

        internal void AddBookingSheetOrder(EditablePaymentFinalCompensation compensation)
        {
            AddBookingSheetOrderToGroup(compensation);
        }

        /// <summary>
        /// Keeps members whose id is in the given list, in the full list's order; ids with no
        /// matching member are ignored. Totals are not recalculated, since they cover all members.
        /// </summary>
        internal void SetActualCompensations(List<int> compensations)
        {
            _actualCompensations = new List<EditablePaymentFinalCompensation>(_allCompensations.Where(x => compensations.Contains(x.FinalCompensation.BlFinalCompensation.CompensationInternalId)).ToList());
        }

        /// <summary>
        /// Returns the member with the same CompensationInternalId, or null when none matches.
        /// </summary>
        internal EditablePaymentFinalCompensation GetFinalCompensation(
            EditablePaymentFinalCompensation finalOrder)
        {
            return _allCompensations.FirstOrDefault(
                x => x.FinalCompensation.BlFinalCompensation
                    .CompensationInternalId == finalOrder.FinalCompensation.BlFinalCompensation
                    .CompensationInternalId);
        }

        /// <summary>
        /// A null codelist item matches only a group whose type is null.
        /// </summary>
        internal bool Equals(CodelistItem codelistItem)
        {
            return
                codelistItem != null
                ?   (CompensationType != null && CompensationType.Equals(codelistItem))
                :   CompensationType == null;
        }

        /// <summary>
        /// Adding here changes the totals without raising ValueChanged or PaidItemCountChanged.
        /// </summary>
        private
        void AddBookingSheetOrderToGroup (EditablePaymentFinalCompensation editablePaymentFinalCompensation)
        {
            _allCompensations.Add (editablePaymentFinalCompensation);
            CalculatePaidCount (editablePaymentFinalCompensation);
            HookCompensationPaymentItemEvent (editablePaymentFinalCompensation);
        }

        /// <summary>
        /// Snapshots the old totals and rebuilds them. It then raises ValueChanged before
        /// PaidItemCountChanged, each only if its total differs.
        /// </summary>
        private void HandleValueChanged(object sender, EventArgs e)
        {
            var value = _value;
            var count = _paidItemCount;
            UpdateValueAndCount();

            if (value != _value)
            {
                RaiseValueChangedEvent();
            }

            if (count != _paidItemCount)
            {
                RaisePaidItemCountChangedEvent();
            }
        }

        /// <summary>
        /// Full rebuild rather than an incremental update, so a member whose value changed is
        /// counted once, with its new value.
        /// </summary>
        private void UpdateValueAndCount()
        {
            _value = null;
            _paidItemCount = 0;
            foreach (var editablePaymentFinalCompensation in _allCompensations)
            {
                if (!_value.HasValue && editablePaymentFinalCompensation.Value.HasValue)
                {
                    _value = 0;
                }

                if (editablePaymentFinalCompensation.Value.HasValue)
                {
                    _value = _value + editablePaymentFinalCompensation.Value.Value;
                }

                _paidItemCount += editablePaymentFinalCompensation.PaidItemCount;
            }
        }

        private void RaisePaidItemCountChangedEvent()
        {
            if (PaidItemCountChanged != null)
            {
                PaidItemCountChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseValueChangedEvent()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }
    }
}
