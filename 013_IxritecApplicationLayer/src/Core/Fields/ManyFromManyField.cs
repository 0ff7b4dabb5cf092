/*
 * Read-only multi-selection field with a sequence fixed at construction; filled means at least one
 * element, so an empty non-null sequence counts as not filled.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class ManyFromManyField<TValue> : Field<IEnumerable<TValue>>, IManyFromManyField
    {
        internal ManyFromManyField(IEnumerable<TValue> value, ManyFromManyFieldName fieldName)
        {
            FieldName = fieldName;
            _value = value;
        }

        private readonly IEnumerable<TValue> _value;

        public override FieldType Type => FieldType.ManyFromMany;

        public override IEnumerable<TValue> Value => _value;

        public override bool IsFilledValue => _value.Any();
        public ManyFromManyFieldName FieldName { get; }
    }
}
