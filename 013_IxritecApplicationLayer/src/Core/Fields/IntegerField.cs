/*
 * Read-only nullable integer field: the value and field name are fixed at construction, and it is
 * filled when the value is not null.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class IntegerField : Field<int?>, IIntegerField
    {
        internal IntegerField(int? value, IntegerFieldName fieldName)
        {
            FieldName = fieldName;
            _value = value;
        }

        private readonly int? _value;

        public override FieldType Type => FieldType.Integer;
        public IntegerFieldName FieldName { get; }

        public override int? Value => _value;
    }
}
