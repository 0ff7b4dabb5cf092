/*
 * Read-only nullable boolean field: the value and field name are fixed at construction, and a null
 * value counts as not filled.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class LogicalField : Field<bool?>, ILogicalField
    {
        internal LogicalField(bool? value, LogicalFieldName fieldName)
        {
            FieldName = fieldName;
            _value = value;
        }

        private readonly bool? _value;

        public override FieldType Type => FieldType.Logical;
        public LogicalFieldName FieldName { get; }

        public override bool? Value => _value;
    }
}
