/*
 * Getter-only date field: name, nullable value, read-only flag and label.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public interface IDateField
    {
        DateFieldName FieldName { get; }

        DateTime? Value { get; }

        bool IsReadOnly { get; }

        string Label { get; }
    }
}
