/*
 * Holds the final order products of one product group in one order, keyed by product id. The base
 * class receives the id column name, the data source SQL and its parameters; Load creates each
 * FinalOfficialBookingSheetOrderProduct for a requested key, passing this collection's group and
 * order to every item. The SQL unites products assigned to the group with products that appear in
 * the order's rows for that group without being assigned, and both branches leave out combo
 * products. Items are sorted by the assignment sequence number, and LoadItems applies customer,
 * user and sales-team filters before the base load.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    using System.Collections.Generic;
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;

    /// <summary>
    /// Defines the <see cref="FinalOfficialBookingSheetOrderProductCollection" />
    /// </summary>
    public class FinalOfficialBookingSheetOrderProductCollection :
        BusinessObjectCollection<int, FinalOfficialBookingSheetOrderProduct>
    {
        #region Constants

        /// <summary>
        /// Defines the DataSourceStatement
        /// </summary>
        private const string DataSourceStatement =
            @"
         (select BookingSheetProductAssignment.PRD_ID as ProductId
           from BookingSheetProductAssignment
             left outer join Product on 
               Product.PRD_ID = BookingSheetProductAssignment.PRD_ID
          where BookingSheetProductAssignment.BSPG_ID = @productGroupId
            {0}
            and coalesce(Product.PRD_ComboProduct, 0) = 0 
         union
         select BookingSheetOrderRow.PRD_ID as ProductId
           from BookingSheetOrderRow
             left outer join Product on 
               Product.PRD_ID = BookingSheetOrderRow.PRD_ID
               left outer join BookingSheetProductAssignment
                  on BookingSheetProductAssignment.BSPG_ID = BookingSheetOrderRow.BSPG_ID
                 and BookingSheetProductAssignment.PRD_ID = BookingSheetOrderRow.PRD_ID
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGroupId
            and BookingSheetProductAssignment.PRD_ID is null
            and coalesce(Product.PRD_ComboProduct, 0) = 0) ";

        /// <summary>
        /// Defines the OnlyWithPackageUnitCondition
        /// </summary>
        private const string OnlyWithPackageUnitCondition = @"
            and exists (select 1
                          from ProdPackU
                         where ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                           and ProdPackU.PPU_Name = @unitName)
            and exists (select 1
                          from ProdPackU                            
                         where ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID
                           and (   ProdPackU.PPU_Name = BookingSheetProductAssignment.BSPA_PackagingUnit
                                or BookingSheetProductAssignment.BSPA_PackagingUnit is null))";

        /// <summary>
        /// Defines the OrderByStatement
        /// </summary>
        private const string OrderByStatement = @"
         coalesce((select BookingSheetProductAssignment.BSPA_SeqNo
            from BookingSheetProductAssignment
           where BookingSheetProductAssignment.BSPG_ID = @productGroupId
             and BookingSheetProductAssignment.PRD_ID = ProductId), 2147483647)";

        #endregion

        /// <summary>
        /// Defines the _finalOfficialBookingSheetOrder
        /// </summary>
        private readonly FinalOfficialBookingSheetOrder _finalOfficialBookingSheetOrder;

        /// <summary>
        /// Defines the _finalBookingSheetOrderProductGroup
        /// </summary>
        private readonly FinalOfficialBookingSheetOrderProductGroup _finalBookingSheetOrderProductGroup;

        /// <summary>
        /// Initializes a new instance of the <see cref="FinalOfficialBookingSheetOrderProductCollection"/> class.
        /// </summary>
        /// <param name="finalBookingSheetOrderProductGroup">The finalBookingSheetOrderProductGroup<see cref="FinalOfficialBookingSheetOrderProductGroup"/></param>
        /// <param name="finalOfficialBookingSheetOrder">The finalOfficialBookingSheetOrder<see cref="FinalOfficialBookingSheetOrder"/></param>
        internal FinalOfficialBookingSheetOrderProductCollection(FinalOfficialBookingSheetOrderProductGroup finalBookingSheetOrderProductGroup, FinalOfficialBookingSheetOrder finalOfficialBookingSheetOrder)
            : base(
                "ProductId",
                string.Format(DataSourceStatement, finalOfficialBookingSheetOrder.IsFromPayment ? OnlyWithPackageUnitCondition : string.Empty),
                string.Empty,
                new DbStringParameter("unitName", finalBookingSheetOrderProductGroup.Unit, true),
                new DbIntParameter("productGroupId", finalBookingSheetOrderProductGroup.ProductGroupInternalId),
                new DbIntParameter("bookingSheetOrderId", finalOfficialBookingSheetOrder.BookingSheetOrderInternalId))
        {
            // The base call fills the {0} placeholder in the assigned-products branch: for orders
            // coming from payment it keeps only products that have a package named after the
            // group's unit and whose assignment's packaging unit either exists as a package or is
            // null. For other orders the placeholder becomes empty. The unitName parameter is
            // passed in both cases. The union removes duplicate product ids, and coalesce counts
            // products missing from the Product table as non-combo.
            _finalOfficialBookingSheetOrder = finalOfficialBookingSheetOrder;
            _finalBookingSheetOrderProductGroup = finalBookingSheetOrderProductGroup;
            // Assigned products sort by their sequence number; products present only in order rows
            // have no assignment row, so coalesce gives them 2147483647 (int.MaxValue) and they
            // come last.
            SetItemsOrder(new SortingDescription(OrderByStatement, SortingDirection.Ascending));
        }

        /// <summary>
        /// The LoadItems
        /// </summary>
        /// <param name="filterBuilder">The filterBuilder<see cref="FinalBookingSheetOrderProductCollectionFilterBuilder"/></param>
        /// <returns>The <see cref="IEnumerable{int}"/></returns>
        public IEnumerable<int> LoadItems(FinalBookingSheetOrderProductCollectionFilterBuilder filterBuilder)
        {
            // The filter builder needs the order's customer, user and the definition's sales team
            // before the query runs, so this must happen before the base load.
            filterBuilder.SetFilterParameters(_finalOfficialBookingSheetOrder.Customer,
                _finalOfficialBookingSheetOrder.User,
                _finalOfficialBookingSheetOrder.BookingSheetDefinition.SalesTeam);
            // Returns the product ids loaded by the base collection under the given filter.
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// The GetFinalBookingSheetOrderProduct
        /// </summary>
        /// <param name="productInternalId">The productInternalId<see cref="int"/></param>
        /// <returns>The <see cref="FinalOfficialBookingSheetOrderProduct"/></returns>
        public FinalOfficialBookingSheetOrderProduct GetFinalBookingSheetOrderProduct(int productInternalId)
            => GetObjectByInternalId(productInternalId);

        /// <summary>
        /// The GetFinalBookingSheetOrderProductAtIndex
        /// </summary>
        /// <param name="index">The index<see cref="int"/></param>
        /// <returns>The <see cref="FinalOfficialBookingSheetOrderProduct"/></returns>
        public FinalOfficialBookingSheetOrderProduct GetFinalBookingSheetOrderProductAtIndex(int index)
            => GetObjectAtIndex(index);

        /// <summary>
        /// The Load
        /// </summary>
        /// <param name="primaryKey">The primaryKey<see cref="int"/></param>
        /// <returns>The <see cref="FinalOfficialBookingSheetOrderProduct"/></returns>
        protected override FinalOfficialBookingSheetOrderProduct Load(int primaryKey) =>
            new FinalOfficialBookingSheetOrderProduct(_finalBookingSheetOrderProductGroup, _finalOfficialBookingSheetOrder, primaryKey);
    }
}
