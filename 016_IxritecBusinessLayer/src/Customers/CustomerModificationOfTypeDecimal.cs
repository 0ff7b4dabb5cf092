/*
 * Holds a change to a decimal customer field as nullable old and new values. OldDbValue and
 * NewDbValue turn them into four-decimal invariant text, and InitValues parses that text back.
 */
using System;

namespace Ixritec.BusinessLayer.Customers
{
  public class CustomerModificationOfTypeDecimal : CustomerModification
  {
    internal CustomerModificationOfTypeDecimal(int customerModificationRequestInternalId, int customerModificationInternalId) : base(customerModificationRequestInternalId, customerModificationInternalId)
    { }

    internal CustomerModificationOfTypeDecimal(CustomerField customerField, bool requiresApproval) : base(customerField, requiresApproval)
    { }

    public decimal? OldValue { get; internal set; }
    public decimal? NewValue { get; internal set; }

    public override CustomerFieldType Type { get { return CustomerFieldType.Decimal; } }

    internal override string OldDbValue
    {
      get
      {
        if (OldValue == null)
        {
          return null;
        }

        // The "0.0000" pattern always writes exactly four decimals after a point, so 5m becomes
        // "5.0000" and 1.23456m is rounded to "1.2346", losing the finer digits.
        return OldValue.Value.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    internal override string NewDbValue
    {
      get
      {
        if (NewValue == null)
        {
          return null;
        }

        return NewValue.Value.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    internal override void InitValues(string oldValue, string newValue)
    {
      decimal value;
      // NumberStyles.Number with the invariant culture accepts a point as decimal separator,
      // commas as group separators and a sign, so "1,000.5" gives 1000.5. Null or unparseable text
      // gives null.
      OldValue = (oldValue != null && Decimal.TryParse(oldValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value)) ? value : (decimal?)null;
      NewValue = (newValue != null && Decimal.TryParse(newValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value)) ? value : (decimal?)null;
    }
  }
}
