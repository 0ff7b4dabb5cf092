/*
 * Lists the product groups of one booking sheet order's booking sheet definition as group ids, and
 * builds a FinalConfirmedSuggestedBookingSheetOrderProductGroup for an id on demand. The
 * constructor gives the base collection a distinct group-id select, a SQL source, filter fragments
 * built from the constants below, and the order's ids as parameters. It then sorts groups by their
 * first assignment sequence. LoadItems first gives the supplied filter builder the order's
 * customer, user, sales team and id, and every item that Load creates shares the same order
 * instance.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class FinalConfirmedSuggestedBookingSheetOrderProductGroupCollection : BusinessObjectCollection<int, FinalConfirmedSuggestedBookingSheetOrderProductGroup>
    {
        /// <summary>
        /// The order id sits in the join condition rather than in a where clause, so groups with no
        /// row for this order still come back with null BookingSheetOrderRow columns. A group with
        /// several rows for the order yields several joined rows.
        /// </summary>
        private const string _dataSourceStatement = @"
         BookingSheetProductGroup
            left outer join BookingSheetOrderRow
              on BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
             and BookingSheetOrderRow.BSPG_ID = BookingSheetProductGroup.BSPG_ID";
        private const string _finalBookingSheetProductGroupStatement = @"
         and BookingSheetProductGroup.BS_ID = @bookingSheetId";
        /// <summary>
        /// Keeps a group that already has a row in this order, or that has an assigned product
        /// offering a packaging unit named like the group's packaging unit.
        /// </summary>
        private const string _onlyGroupContainsAtLeastOneProductWithGroupUnitStatement = @"
         and (   BookingSheetOrderRow.BSPG_ID is not null
              or exists (select 1
                           from BookingSheetProductAssignment
                            join ProdPackU
                              on ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                             and ProdPackU.PPU_Name = BookingSheetProductGroup.BSPG_PackagingUnit
                          where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID)
             )";

        /// <summary>
        /// Has the same shape as the previous filter, but the unit is matched against each
        /// assignment's own packaging unit, and an assignment with no unit matches any unit of its
        /// product. The fragments are concatenated with and, so a group without an order row must
        /// pass both checks.
        /// </summary>
        private const string _onlyGroupContainsAtLeastOneProductStatement = @"
         and (   BookingSheetOrderRow.BSPG_ID is not null
              or exists (select 1
                           from BookingSheetProductAssignment
                             join ProdPackU
                               on ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID                             
                          where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                            and (   BookingSheetProductAssignment.BSPA_PackagingUnit = ProdPackU.PPU_Name
                                 or BookingSheetProductAssignment.BSPA_PackagingUnit is null))
              )";

        private readonly BookingSheetOrder _finalConfirmedSuggestedBookingSheetOrder;

        internal FinalConfirmedSuggestedBookingSheetOrderProductGroupCollection(BookingSheetOrder finalConfirmedSuggestedBookingSheetOrder)
            : base("DISTINCT BookingSheetProductGroup.BSPG_ID",
                _dataSourceStatement,
                _finalBookingSheetProductGroupStatement
                + _onlyGroupContainsAtLeastOneProductWithGroupUnitStatement
                + _onlyGroupContainsAtLeastOneProductStatement,
                new DbIntParameter("bookingSheetOrderId", finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId),
                new DbIntParameter("bookingSheetId", finalConfirmedSuggestedBookingSheetOrder.BookingSheetDefinition.BookingSheetDefinitionInternalId))
        {
            _finalConfirmedSuggestedBookingSheetOrder = finalConfirmedSuggestedBookingSheetOrder;

            // Groups are ordered by their lowest assignment sequence number, and a group with no
            // assignments gets a null minimum.
            SetItemsOrder(new SortingDescription(
                @"(select min(BSPA_SeqNo) from BookingSheetProductAssignment where BSPG_ID = BookingSheetProductGroup.BSPG_ID)",
                SortingDirection.Ascending));
        }

        public IEnumerable<int> LoadItems(FinalBookingSheetOrderProductGroupCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.SetFilterParameters(
                _finalConfirmedSuggestedBookingSheetOrder.Customer,
                _finalConfirmedSuggestedBookingSheetOrder.User,
                _finalConfirmedSuggestedBookingSheetOrder.BookingSheetDefinition.SalesTeam,
                _finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId);

            return base.LoadItems(filterBuilder);
        }

        public FinalConfirmedSuggestedBookingSheetOrderProductGroup GetFinalConfirmedSuggestedBookingSheetOrderProductGroup(int productGroupInternalId)
        {
            return GetObjectByInternalId(productGroupInternalId);
        }

        public FinalConfirmedSuggestedBookingSheetOrderProductGroup GetFinalConfirmedSuggestedBookingSheetOrderProductGroupAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override FinalConfirmedSuggestedBookingSheetOrderProductGroup Load(int primaryKey)
        {
            return new FinalConfirmedSuggestedBookingSheetOrderProductGroup(primaryKey, _finalConfirmedSuggestedBookingSheetOrder);
        }
    }
}
