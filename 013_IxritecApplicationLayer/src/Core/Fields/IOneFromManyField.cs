/*
 * One-from-many field: name, read-only flag and label, with no value.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public interface IOneFromManyField
    {
        OneFromManyFieldName FieldName { get; }

        bool IsReadOnly { get; }

        string Label { get; }
    }
}
