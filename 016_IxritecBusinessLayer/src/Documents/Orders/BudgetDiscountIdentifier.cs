/*
 * Pairs an optional product id with an applied discount id in a struct, so copies are independent
 * and default equality compares both fields.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
   internal struct BudgetDiscountIdentifier
   {
      internal BudgetDiscountIdentifier(int? productInternalId, int appliedDiscountInternalId)
         : this()
      {
         ProductInternalId         = productInternalId;
         AppliedDiscountInternalId = appliedDiscountInternalId;
      }

      internal int? ProductInternalId { get; set; }

      internal int AppliedDiscountInternalId { get; set; }
   }
}
