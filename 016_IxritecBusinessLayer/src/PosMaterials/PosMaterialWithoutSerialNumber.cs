/*
 * A material at a customer counted by quantity instead of serial number. It reports its kind as
 * WithoutSerialNumber.
 */
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.PosMaterials
{
      public class PosMaterialWithoutSerialNumber : PosMaterial
      {
            internal PosMaterialWithoutSerialNumber(Customer customer, int posMaterialInternalId, int productId)
                  : base(customer, posMaterialInternalId, productId)
            {
            }

            public decimal Quantity
            {
                  // A null stored quantity reads as 0.
                  get { return PosMaterialQuantity.GetValueOrDefault(); }
            }

            public override PosMaterialSerialNumberType PosMaterialSerialNumberType
            {
                  get { return PosMaterialSerialNumberType.WithoutSerialNumber; }
            }
      }
}
