/*
 * Editable nullable boolean field driven by delegates given at construction; unlike the integer
 * field, its save delegate takes no argument. Save and RevertChanges act only when Value differs
 * from OriginalValue and always leave the two equal. SetNewValueAsync forwards the new value and
 * raises ValueChanged when it differs from the old one.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class LogicalEditableField : EditableField<bool?>, ILogicalField
    {
        private readonly Action _save;
        private readonly Action<bool?> _revert;
        private readonly Func<bool?, Task> _setValue;
        private readonly bool _isNullable;

        internal LogicalEditableField(bool? value, LogicalFieldName fieldName, Action save, Action<bool?> revert, Func<bool?, Task> setValue, bool isNullable = true)
            : base(value)
        {
            _save = save;
            _revert = revert;
            _setValue = setValue;
            _isNullable = isNullable;

            Type = FieldType.Logical;
            FieldName = fieldName;
        }

        public override FieldType Type { get; }
        public LogicalFieldName FieldName { get; }
        public bool IsNullable => _isNullable;

        internal override bool Save()
        {
            // Comparison of bool? values: true against null is a change, null against null is not.
            bool wasValueChaged = WasValueChaged();
            if (_save != null && wasValueChaged)
            {
                // The throw happens when the value is null and the field is not nullable.
                if (Value == null && !_isNullable)
                {
                    throw new InvalidOperationException();
                }
                _save();
            }

            // Updates the baseline even when no save delegate exists.
            SetOriginalValue(Value);
            return wasValueChaged;
        }

        internal override bool RevertChanges()
        {
            bool wasValueChaged = WasValueChaged();
            if (_revert != null && wasValueChaged)
            {
                // The revert delegate gets the saved value before the field itself is reset, and
                // only when there is a change.
                _revert(OriginalValue);
            }

            SetValue(OriginalValue);
            return wasValueChaged;
        }

        protected override async Task SetNewValueAsync(bool? newValue, bool? oldValue)
        {
            if (_setValue != null)
            {
                // Checks Value, which the base class has already set to newValue.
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
