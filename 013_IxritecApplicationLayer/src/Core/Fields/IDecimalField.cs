/*
 * Getter-only decimal field: name, nullable value, read-only flag and label.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public interface IDecimalField
    {
        DecimalFieldName FieldName { get; }

        decimal? Value { get; }

        bool IsReadOnly { get; }

        string Label { get; }
    }
}
