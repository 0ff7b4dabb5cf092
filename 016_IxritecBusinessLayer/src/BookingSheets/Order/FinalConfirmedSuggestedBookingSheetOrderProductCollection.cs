using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    /// <summary>
    /// Represents a collection of suggested and confirmed booking sheet order products. It the id is an Int32 and
    /// its internal identifier in the database.
    /// </summary>
    public class FinalConfirmedSuggestedBookingSheetOrderProductCollection :
        BusinessObjectCollection<int, FinalConfirmedSuggestedBookingSheetOrderProduct>
    {
        #region Private fields

        /// <summary>
        /// Ids of the products in the group: those assigned in the definition, plus those that have
        /// rows in this order even if no longer assigned. Union removes ids that appear in both.
        /// Combo products are always left out, and a product id missing from the Product table
        /// counts as non-combo. The {0} slot receives extra conditions for the assignment part
        /// only.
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
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGroupId
            and coalesce(Product.PRD_ComboProduct, 0) = 0) ";

        /// <summary>
        /// Used only for orders that come from payment. It keeps assigned products that have a
        /// package with the group's unit name and whose assigned packaging unit, if set, exists as
        /// a package. Products that only have order rows are not filtered by this.
        /// </summary>
        private const string OnlyWithPackageUnitCondition =
            @"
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
        /// Sorts by the product's assignment sequence number. Products that have no sequence
        /// number, or are in the order without an assignment, get the largest Int32 value, so they
        /// sort last.
        /// </summary>
        private const string OrderByStatement =
            @"
         coalesce((select BookingSheetProductAssignment.BSPA_SeqNo
            from BookingSheetProductAssignment
           where BookingSheetProductAssignment.BSPG_ID = @productGroupId
             and BookingSheetProductAssignment.PRD_ID = ProductId), 2147483647)";

        /// <summary>
        /// Passed to every product this collection loads.
        /// </summary>
        private readonly BookingSheetOrder _finalConfirmedSuggestedBookingSheetOrder;
        private readonly FinalConfirmedSuggestedBookingSheetOrderProductGroup _finalConfirmedSuggestedBookingSheetOrderProductGroup;

        #endregion

        #region Creation and destruction

        /// <summary>
        /// This constructor is used for creating objects representing suggestions, 
        /// that is where user confirmation was not possible.
        /// </summary>
        /// <param name="finalConfirmedSuggestedBookingSheetOrderProductGroup"></param>
        /// <param name="bookingSheetOrder"></param>
        internal FinalConfirmedSuggestedBookingSheetOrderProductCollection(FinalConfirmedSuggestedBookingSheetOrderProductGroup finalConfirmedSuggestedBookingSheetOrderProductGroup, BookingSheetOrder bookingSheetOrder)
            : base("ProductId", String.Format(FinalConfirmedSuggestedBookingSheetOrderProductCollection.DataSourceStatement, bookingSheetOrder.IsFromPayment ? FinalConfirmedSuggestedBookingSheetOrderProductCollection.OnlyWithPackageUnitCondition : string.Empty), 
                  String.Empty, 
                  new DbStringParameter("unitName", finalConfirmedSuggestedBookingSheetOrderProductGroup.Unit, true),
                  new DbIntParameter("productGroupId", finalConfirmedSuggestedBookingSheetOrderProductGroup.ProductGroupInternalId),
                  new DbIntParameter("bookingSheetOrderId", bookingSheetOrder.BookingSheetOrderInternalId))
        {
            // These fields are used later by LoadItems and Load to build products and set filter
            // parameters.
            _finalConfirmedSuggestedBookingSheetOrder = bookingSheetOrder;
            _finalConfirmedSuggestedBookingSheetOrderProductGroup = finalConfirmedSuggestedBookingSheetOrderProductGroup;
            // Ascending order, so assigned products follow their sequence number.
            SetItemsOrder(new SortingDescription(OrderByStatement, SortingDirection.Ascending));
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Loads all items of this collection into memory using the specified filter builder. If any items were loaded earlier 
        /// they are removed first. If the filter builder is null no filters are applied. Primary keys of the loaded items are returned.
        /// </summary>
        /// <param name="filterBuilder">Filter builder specifing how to filter the rows of this collection.</param>
        /// <returns>Enumerable of loaded items' primary keys.</returns>
        public IEnumerable<int> LoadItems(FinalBookingSheetOrderProductCollectionFilterBuilder filterBuilder)
        {
            // The filter builder must not be null here, because it is dereferenced before loading.
            // Its parameters are set from the order's customer, user and sales team.
            filterBuilder.SetFilterParameters(_finalConfirmedSuggestedBookingSheetOrder.Customer, _finalConfirmedSuggestedBookingSheetOrder.User, _finalConfirmedSuggestedBookingSheetOrder.BookingSheetDefinition.SalesTeam);
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Gets a final confirmed suggested booking sheet order product based on specified internal identifier.
        /// </summary>
        /// <param name="productInternalId">Internal identifier of final confirmed suggested booking sheet order product.</param>
        /// <returns>Final confirmed suggested booking sheet order product object.</returns>
        public FinalConfirmedSuggestedBookingSheetOrderProduct GetFinalBookingSheetOrderProduct(int productInternalId)
        {
            // Lookup by product id, which is this collection's primary key.
            return GetObjectByInternalId(productInternalId);
        }

        /// <summary>
        /// Gets a final confirmed suggested booking sheet order product based on specified index.
        /// </summary>
        /// <param name="index">Index of final confirmed suggested booking sheet order product.</param>
        /// <returns>Final confirmed suggested booking sheet order product object.</returns>
        public FinalConfirmedSuggestedBookingSheetOrderProduct GetFinalBookingSheetOrderProductAtIndex(int index)
        {
            // Index follows the sequence-number order set in the constructor.
            return GetObjectAtIndex(index);
        }

        #endregion

        #region Overridden methods

        /// <summary>
        /// Calls the constructor with the specified primary key and returns it.
        /// </summary>
        /// <param name="primaryKey">Primary key of the item to load.</param>
        /// <returns>Loaded item.</returns>
        protected override FinalConfirmedSuggestedBookingSheetOrderProduct Load(int primaryKey)
        {
            // Each item is built with its own database query; see the product constructor.
            return new FinalConfirmedSuggestedBookingSheetOrderProduct(_finalConfirmedSuggestedBookingSheetOrderProductGroup,
                _finalConfirmedSuggestedBookingSheetOrder, primaryKey);
        }

        #endregion
    }
}
