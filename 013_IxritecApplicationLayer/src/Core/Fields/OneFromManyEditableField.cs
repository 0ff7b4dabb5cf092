/*
 * Editable single-selection field over reference items: save, revert and set are delegates given
 * at construction, and a provider supplies the selectable items. Save and RevertChanges act only
 * when the selection differs from the saved one and always leave the two equal. Setting a value
 * forwards it to the set delegate without raising ValueChanged.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class OneFromManyEditableField<TValue> : EditableField<TValue>, IOneFromManyField
        where TValue : class
    {
        private readonly Action<TValue> _save;
        private readonly Action<TValue> _revert;
        private readonly Func<TValue, Task> _setValue;
        private readonly Func<Task<CollectionPresenter<TValue>>> _getPossibleValues;

        internal OneFromManyEditableField(
            TValue value,
            OneFromManyFieldName fieldName,
            Action<TValue> save,
            Action<TValue> revert,
            Func<TValue, Task> setValue,
            Func<Task<CollectionPresenter<TValue>>> getPossibleValues)
            : base(value)
        {
            _save = save;
            _revert = revert;
            _setValue = setValue;
            _getPossibleValues = getPossibleValues;
            Type = FieldType.OneFromMany;
            FieldName = fieldName;
        }

        public override FieldType Type { get; }
        public OneFromManyFieldName FieldName { get; }
        /// <summary>
        /// Returns whatever the provider yields, fetched again on each call.
        /// </summary>
        public async Task<CollectionPresenter<TValue>> GetPossibleValuesAsync() => await _getPossibleValues();

        internal override bool Save()
        {
            bool wasValueChaged = WasValueChaged();
            if (_save != null && wasValueChaged)
            {
                _save(Value);
            }

            // Runs even without a save delegate, so the current selection becomes the baseline.
            SetOriginalValue(Value);
            return wasValueChaged;
        }

        internal override bool RevertChanges()
        {
            bool wasValueChaged = WasValueChaged();
            if (_revert != null && wasValueChaged)
            {
                _revert(OriginalValue);
            }

            SetValue(OriginalValue);
            return wasValueChaged;
        }

        protected override async Task SetNewValueAsync(TValue newValue, TValue oldValue)
        {
            if (_setValue != null)
            {
                await _setValue(newValue);
            }
        }

        /// <summary>
        /// Null against an item is a change and both null is not; two items are compared with the
        /// item's own Equals, which is reference equality unless the type overrides it.
        /// </summary>
        private bool WasValueChaged()
        {
            return
                (Value == null && OriginalValue != null)
                || (Value != null && !Value.Equals(OriginalValue));
        }
    }
}
