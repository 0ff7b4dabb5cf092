/*
 * Base for read-only fields: subclasses supply Value, which counts as filled when it is not null.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public abstract class Field<TValue> : FieldBase
    {
        public abstract TValue Value { get; }

        public override bool IsFilledValue => Value != null;
        public override bool IsReadOnly => true;
    }
}
