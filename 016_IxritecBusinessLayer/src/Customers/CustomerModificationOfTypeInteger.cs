/*
 * Holds a change to an integer customer field as nullable old and new values. OldDbValue and
 * NewDbValue write them as invariant-culture text, and InitValues reads that text back.
 */
using System;

namespace Ixritec.BusinessLayer.Customers
{
  public class CustomerModificationOfTypeInteger : CustomerModification
  {
    internal CustomerModificationOfTypeInteger(int customerModificationRequestInternalId, int customerModificationInternalId) : base(customerModificationRequestInternalId, customerModificationInternalId)
    { }

    internal CustomerModificationOfTypeInteger(CustomerField customerField, bool requiresApproval) : base(customerField, requiresApproval)
    { }

    public int? OldValue { get; internal set; }
    public int? NewValue { get; internal set; }

    public override CustomerFieldType Type { get { return CustomerFieldType.Integer; } }

    internal override string OldDbValue
    {
      get
      {
        if (OldValue == null)
        {
          return null;
        }

        return OldValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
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

        return NewValue.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
      }
    }

    internal override void InitValues(string oldValue, string newValue)
    {
      int value;
      // Int32.TryParse without a culture uses the current one, while the DbValue properties write
      // invariant text. Plain digits such as "-15" read back unchanged. "2147483648" overflows, so
      // TryParse fails and the value is null.
      OldValue = (oldValue != null && Int32.TryParse(oldValue, out value)) ? value : (int?)null;
      NewValue = (newValue != null && Int32.TryParse(newValue, out value)) ? value : (int?)null;
    }
  }
}
