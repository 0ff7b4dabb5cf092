/*
 * Common field shape with an assembly-internal Id. Equals needs the same Type, an Id that is set
 * and equal, and a non-null equal Label; a field lacking Id or Label is not equal even to itself.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public abstract class FieldBase
    {
        public abstract FieldType Type { get; }
        public string Label { get; internal set; }
        public abstract bool IsReadOnly { get; }
        public abstract bool IsFilledValue { get; }
        internal int? Id { get; set; }

        public override bool Equals(object obj)
        {
            bool isEquals = false;
            if (obj is FieldBase field)
            {
                isEquals = field.Type.Equals(Type)
                    && (Id.HasValue && field.Id.Equals(Id) && Label != null && Equals(field.Label, Label));
            }
            return isEquals;
        }
    }
}
