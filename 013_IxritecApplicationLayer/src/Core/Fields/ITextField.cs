/*
 * Getter-only text field: name, string value, read-only flag and label.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public interface ITextField
    {
        TextFieldName FieldName { get; }

        string Value { get; }

        bool IsReadOnly { get; }

        string Label { get; }
    }
}
