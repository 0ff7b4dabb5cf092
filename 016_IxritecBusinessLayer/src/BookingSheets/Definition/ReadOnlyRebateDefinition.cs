/*
 * Rebate definition that loads like any other but always passes true as the read-only flag to its
 * base.
 */
using Ixritec.BusinessLayer.BookingSheets.Order;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class ReadOnlyRebateDefinition : RebateDefinition
   {
      public ReadOnlyRebateDefinition(BookingSheetProductGroup productGroup, int rebateId, int? bookingSheetOrderId)
         : base(productGroup, rebateId, bookingSheetOrderId, true)
      {
      }
   }
}
