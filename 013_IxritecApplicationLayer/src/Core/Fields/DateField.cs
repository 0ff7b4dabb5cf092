/*
 * Read-only date field that returns the nullable date and field name passed to its constructor and
 * reports its type as Date.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Fields
{
  public class DateField: Field<DateTime?>, IDateField
  {
    private readonly DateTime? _value;

    internal DateField(DateTime? value, DateFieldName fieldName)
    {
      FieldName = fieldName;
      _value = value;
    }

    public override FieldType Type => FieldType.Date;
    public override DateTime? Value => _value;
    public DateFieldName FieldName { get; }
  }
}
