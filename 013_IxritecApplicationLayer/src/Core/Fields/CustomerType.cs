/*
 * Party kind: Customer, value 0 and the default, or Wholesaler.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public enum CustomerType
    {
        Customer,
        Wholesaler
    }
}
