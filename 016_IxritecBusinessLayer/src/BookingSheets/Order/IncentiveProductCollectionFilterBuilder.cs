/*
 * Builds SQL filters for an incentive product collection. Each public method sets a flag and adds
 * a clause that keeps only products that are, or are not, listed as incentive products of the
 * order bound to @bookingSheetOrderId.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   public class IncentiveProductCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      /// <summary>
      /// The clause starts with "and", so it is appended to an existing condition on ProductId.
      /// </summary>
      private const string OnlyFilledIncentiveProductsStatement =
         @"
         and ProductId in (select BookingSheetOrderIncentiveProduct.PRD_ID
                             from BookingSheetOrderIncentiveProduct
                            where BookingSheetOrderIncentiveProduct.BSOH_ID = @bookingSheetOrderId)";

      private const string OnlyNonFilledIncentiveProductsStatement =
         @"
         and ProductId not in (select BookingSheetOrderIncentiveProduct.PRD_ID
                                 from BookingSheetOrderIncentiveProduct
                                where BookingSheetOrderIncentiveProduct.BSOH_ID = @bookingSheetOrderId)";
      
      /// <summary>
      /// Records that the filled-only filter was added; nothing here clears it.
      /// </summary>
      internal bool FilledIncentiveProductsOnly { get; private set; }

      internal bool NonFilledIncentiveProductsOnly { get; private set; }

      /// <summary>
      /// Adding the filter and setting the flag happen together, so the flag always matches the
      /// added clause.
      /// </summary>
      public void FilterFilledIncentiveProductsOnly()
      {
         FilledIncentiveProductsOnly = true;
         AddFilter(new Filter(OnlyFilledIncentiveProductsStatement));
      }

      public void FilterNonFilledIncentiveProductsOnly()
      {
         NonFilledIncentiveProductsOnly = true;
         AddFilter(new Filter(OnlyNonFilledIncentiveProductsStatement));
      }
   }
}
