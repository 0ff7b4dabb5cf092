/*
 * Editable text field with save, revert and set delegates and a length limit. Save and
 * RevertChanges act only when the text differs from the saved text and always end with both equal;
 * Save refuses text longer than MaxLength. Setting a value forwards it and raises ValueChanged
 * when it differs from the old text.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class TextEditableField : EditableField<string>, ITextField
    {
        private readonly Action<string> _save;
        private readonly Action<string> _revert;
        private readonly Func<string, Task> _setValue;

        internal TextEditableField(
            string value, 
            TextFieldName fieldName, 
            Action<string> save, 
            Action<string> revert, 
            Func<string, Task> setValue,
            int maxLength)
            : base(value)
        {
            _save = save;
            _revert = revert;
            _setValue = setValue;
            MaxLength = maxLength;

            Type = FieldType.Text;
            FieldName = fieldName;
        }

        public override FieldType Type { get; }
        public TextFieldName FieldName { get; }
        /// <summary>
        /// Nullable, yet the constructor always sets it from an int.
        /// </summary>
        public int? MaxLength { get; }
        /// <summary>
        /// Null and empty text both count as not filled.
        /// </summary>
        public override bool IsFilledValue => !String.IsNullOrEmpty(Value);

        /// <summary>
        /// Null text is valid; with MaxLength 10, five characters pass and twelve fail.
        /// </summary>
        public bool IsValueValid => (Value == null || MaxLength == null || Value.Length <= MaxLength);

        internal override bool Save()
        {
            bool wasValueChaged = WasValueChaged();
            if (_save != null && wasValueChaged)
            {
                // Checked only when a save delegate exists and the text changed; over-long text
                // that reaches here throws and leaves the baseline unchanged.
                if (!IsValueValid)
                {
                    throw new InvalidOperationException();
                }
                _save(Value);
            }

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

        protected override async Task SetNewValueAsync(string newValue, string oldValue)
        {
            if (_setValue != null)
            {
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
