/*
 * Editable multi-selection field whose value is a sequence of reference items, with save, revert
 * and set delegates plus a provider of selectable items. Changes are found by comparing the
 * current sequence with the saved one, element by element and in order. Setting a value only
 * forwards it to the set delegate; unlike the integer, text and boolean fields, this field raises
 * no ValueChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class ManyFromManyEditableField<TValue> : EditableField<IEnumerable<TValue>>, IManyFromManyField
        where TValue : class
    {
        private readonly Action _save;
        private readonly Action<IEnumerable<TValue>> _revert;
        private readonly Func<IEnumerable<TValue>, Task> _setValue;
        private readonly Func<Task<CollectionPresenter<TValue>>> _getPossibleValues;

        internal ManyFromManyEditableField(
            IEnumerable<TValue> value,
            ManyFromManyFieldName fieldName,
            Action save,
            Action<IEnumerable<TValue>> revert,
            Func<IEnumerable<TValue>, Task> setValue,
            Func<Task<CollectionPresenter<TValue>>> getPossibleValues)
            : base(value)
        {
            _getPossibleValues = getPossibleValues;
            Type = FieldType.ManyFromMany;
            _save = save;
            _revert = revert;
            _setValue = setValue;
            FieldName = fieldName;
        }

        public override FieldType Type { get; }
        /// <summary>
        /// Filled when the sequence holds at least one item.
        /// </summary>
        public override bool IsFilledValue => Value.Any();
        public ManyFromManyFieldName FieldName { get; }
        /// <summary>
        /// Each call awaits the provider again; no result is cached.
        /// </summary>
        public async Task<CollectionPresenter<TValue>> GetPossibleValuesAsync() => await _getPossibleValues();

        internal override bool Save()
        {
            bool wasValueChanged = WasValueChanged();
            if (_save != null && wasValueChanged)
            {
                // The save delegate receives no selection.
                _save();
            }

            SetOriginalValue(Value);
            return wasValueChanged;
        }

        internal override bool RevertChanges()
        {
            bool wasValueChanged = WasValueChanged();
            if (_revert != null && wasValueChanged)
            {
                _revert(OriginalValue);
            }

            SetValue(OriginalValue);
            return wasValueChanged;
        }

        protected override async Task SetNewValueAsync(IEnumerable<TValue> newValue, IEnumerable<TValue> oldValue)
        {
            if (_setValue != null)
            {
                await _setValue(newValue);
            }
        }

        /// <summary>
        /// Null on exactly one side counts as changed, both null as unchanged, and different counts
        /// as changed. With equal counts SequenceEqual decides, so order matters: [a, b] against
        /// [b, a] is a change.
        /// </summary>
        private bool WasValueChanged()
        {
            if (Value != null || OriginalValue == null)
            {
                if (Value == null || OriginalValue != null)
                {
                    // Count and SequenceEqual may each enumerate both sequences again.
                    if (Value == null || OriginalValue == null || Value.Count() == OriginalValue.Count())
                    {
                        return Value != null && OriginalValue != null && !Value.SequenceEqual(OriginalValue);
                    }
                }

            }

            return true;
        }
    }
}
