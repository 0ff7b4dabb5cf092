/*
 * Read-only single-selection field: the chosen item and field name are fixed at construction, and
 * it is filled when the item is not null.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class OneFromManyField<TValue> : Field<TValue>, IOneFromManyField
    {
        internal OneFromManyField(TValue value, OneFromManyFieldName fieldName)
        {
            FieldName = fieldName;
            _value = value;
        }

        private readonly TValue _value;

        public override FieldType Type => FieldType.OneFromMany;
        public OneFromManyFieldName FieldName { get; }

        public override TValue Value => _value;
    }
}
