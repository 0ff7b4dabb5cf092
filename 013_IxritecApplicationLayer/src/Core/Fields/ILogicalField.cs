/*
 * Getter-only logical field: name, nullable value, read-only flag and label.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public interface ILogicalField
    {
        LogicalFieldName FieldName { get; }

        bool? Value { get; }

        bool IsReadOnly { get; }

        string Label { get; }
    }
}
