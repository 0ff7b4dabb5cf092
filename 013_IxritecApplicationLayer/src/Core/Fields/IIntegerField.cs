/*
 * Getter-only integer field: name, nullable value, read-only flag and label.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public interface IIntegerField
    {
        IntegerFieldName FieldName { get; }

        int? Value { get; }

        bool IsReadOnly { get; }

        string Label { get; }
    }
}
