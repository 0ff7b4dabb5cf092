/*
 * Read-only decimal field that returns the nullable decimal and field name given to its
 * constructor and reports its type as Decimal.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
  public class DecimalField: Field<decimal?>, IDecimalField
  {
    private readonly decimal? _value;

    internal DecimalField(decimal? value, DecimalFieldName fieldName)
    {
      FieldName = fieldName;
      _value = value;
    }

    public override FieldType Type => FieldType.Decimal;
    public override decimal? Value => _value;
    public DecimalFieldName FieldName { get; }
  }
}
