namespace Ixritec.ApplicationLayer.Core.Fields
{
    /// <summary>
    /// Read-only text field; null and empty text are both unfilled.
    /// </summary>
    public class TextField : Field<string>, ITextField
    {
        internal TextField(string value, TextFieldName fieldName)
        {
            FieldName = fieldName;
            _value = value;
        }

        private readonly string _value;

        public override FieldType Type => FieldType.Text;
        public TextFieldName FieldName { get; }

        public override string Value => _value;
        public override bool IsFilledValue => !string.IsNullOrEmpty(_value);
    }
}
