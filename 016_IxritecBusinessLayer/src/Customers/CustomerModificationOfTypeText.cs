/*
 * Holds a change to a text customer field, whose values need no conversion: OldDbValue and
 * NewDbValue return the strings exactly as stored.
 */
namespace Ixritec.BusinessLayer.Customers
{
  public class CustomerModificationOfTypeText : CustomerModification
  {
    internal CustomerModificationOfTypeText(int customerModificationRequestInternalId, int customerModificationInternalId) : base(customerModificationRequestInternalId, customerModificationInternalId)
    { }

    internal CustomerModificationOfTypeText(CustomerField customerField, bool requiresApproval) : base(customerField, requiresApproval)
    { }

    public string OldValue { get; internal set; }
    public string NewValue { get; internal set; }

    public override CustomerFieldType Type { get { return CustomerFieldType.Text; } }

    internal override string OldDbValue { get { return OldValue; } }
    internal override string NewDbValue { get { return NewValue; } }

    /// <summary>
    /// Copies both strings unchanged, so null stays null and any text stays as given, unlike the
    /// numeric variants, where unparseable input becomes null.
    /// </summary>
    internal override void InitValues(string oldValue, string newValue)
    {
      OldValue = oldValue;
      NewValue = newValue;
    }
  }
}
