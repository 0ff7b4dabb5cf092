/*
 * Editable nullable integer field whose save, revert and set steps are delegates given at
 * construction, any of which may be null. Change detection compares Value with OriginalValue, so
 * saving and reverting act only on real changes but always bring the two back in line. Maximum and
 * Minimum are only exposed as properties; no method here checks them.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class IntegerEditableField : EditableField<int?>, IIntegerField
    {
        private readonly Action<int?> _save;
        private readonly Action<int?> _revert;
        private readonly Func<int?, Task> _setValue;
        private readonly bool _isNullable;

        internal IntegerEditableField(int? value, IntegerFieldName fieldName, Action<int?> save, Action<int?> revert, Func<int?, Task> setValue, int? maxValue = null, int? minValue = null, bool isNullable = true)
            : base(value)
        {
            _save = save;
            _revert = revert;
            _setValue = setValue;
            _isNullable = isNullable;

            Type = FieldType.Integer;
            Maximum = maxValue;
            Minimum = minValue;
            FieldName = fieldName;
        }

        public override FieldType Type { get; }
        public IntegerFieldName FieldName { get; }
        public bool IsNullable => _isNullable;
        public int? Maximum { get; }
        public int? Minimum { get; }

        internal override bool Save()
        {
            // Lifted comparison on int?: null against 5 counts as changed, while null against null
            // does not.
            bool wasValueChaged = WasValueChaged();
            if (_save != null && wasValueChaged)
            {
                if (Value == null && !_isNullable)
                {
                    throw new InvalidOperationException();
                }
                _save(Value);
            }

            // Runs even when no save delegate was given, so the current value becomes the saved
            // baseline.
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

            // Restores the value without raising ValueChanged.
            SetValue(OriginalValue);
            return wasValueChaged;
        }

        protected override async Task SetNewValueAsync(int? newValue, int? oldValue)
        {
            if (_setValue != null)
            {
                // Value already holds newValue here, because the base class stores it before
                // calling this method.
                if (Value == null && !_isNullable)
                {
                    throw new InvalidOperationException();
                }
                await _setValue(newValue);
            }

            if (newValue != oldValue)
            {
                RaiseValueChanged();
            }
        }

        private bool WasValueChaged()
        {
            return Value != OriginalValue;
        }
    }
}
