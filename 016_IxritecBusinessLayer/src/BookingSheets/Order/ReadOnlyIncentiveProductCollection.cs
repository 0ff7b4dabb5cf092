/*
 * Lists the incentive product ids that belong to one booking sheet order and creates a read-only
 * incentive product for each requested id. The query unites the products defined on the order's
 * booking sheet with the products stored on the order that the definition lacks. The base
 * collection keys items by ProductId. Items are built through Load, so defined products not stored
 * on the order take the read-only product's no-row path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class ReadOnlyIncentiveProductCollection : BusinessObjectCollection<Int32, ReadOnlyIncentiveProduct>
    {
        /// <summary>
        /// The union also drops duplicate ids; the second part keeps only order products for which
        /// the left join to the definition's incentive products found no match.
        /// </summary>
        private const String DataSourceStatement = @"
         (select BookingSheetIncentiveProduct.PRD_ID as ProductId
            from BookingSheetIncentiveProduct
           where BookingSheetIncentiveProduct.BS_ID = @bookingSheetId
         union
         select BookingSheetOrderIncentiveProduct.PRD_ID as ProductId
           from BookingSheetOrderIncentiveProduct
               left outer join BookingSheetOrderHeader
                  on BookingSheetOrderHeader.BSOH_ID = BookingSheetOrderIncentiveProduct.BSOH_ID
               left outer join BookingSheetIncentiveProduct
                  on BookingSheetIncentiveProduct.BS_ID = BookingSheetOrderHeader.BS_ID
                 and BookingSheetIncentiveProduct.PRD_ID = BookingSheetOrderIncentiveProduct.PRD_ID
          where BookingSheetOrderIncentiveProduct.BSOH_ID = @bookingSheetOrderId
            and BookingSheetIncentiveProduct.PRD_ID is null) ";

        private readonly BookingSheetOrder _bookingSheetOrder;

        internal ReadOnlyIncentiveProductCollection(BookingSheetOrder bookingSheetOrder)
            : base("ProductId", 
                  DataSourceStatement, 
                  String.Empty, 
                  new DbIntParameter("bookingSheetId", bookingSheetOrder.BookingSheetDefinition.BookingSheetDefinitionInternalId),
                  new DbIntParameter("bookingSheetOrderId", bookingSheetOrder.BookingSheetOrderInternalId))
        {
            _bookingSheetOrder = bookingSheetOrder;
        }

        /// <summary>
        /// Filtering is left entirely to the base collection.
        /// </summary>
        public IEnumerable<Int32> LoadItems(IncentiveProductCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        public ReadOnlyIncentiveProduct GetReadOnlyIncentiveProduct(Int32 productId)
        {
            return GetObjectByInternalId(productId);
        }

        public ReadOnlyIncentiveProduct GetReadOnlyIncentiveProductAtIndex(Int32 index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Each call runs the per-product query in the ReadOnlyIncentiveProduct constructor.
        /// </summary>
        protected override ReadOnlyIncentiveProduct Load(Int32 productId)
        {
            return new ReadOnlyIncentiveProduct(_bookingSheetOrder, productId);
        }
    }
}
