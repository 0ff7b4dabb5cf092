/*
 * Loads the product groups of one final official booking sheet order as a collection keyed by
 * group id. The SQL fragments below are joined into a query that selects distinct group ids and is
 * ordered by the groups' lowest assignment sequence number. LoadItems hands the order's customer,
 * user, sales team and order id to the filter builder before the base load runs. Each group object
 * is then built through Load and shares this collection's order.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   public class FinalOfficialBookingSheetOrderProductGroupCollection : BusinessObjectCollection<int, FinalOfficialBookingSheetOrderProductGroup>
   {
      /// <summary>
      /// The left outer join keeps groups that have no row in this order, with null order-row
      /// columns. Groups with several order rows collapse to one through the DISTINCT selection.
      /// </summary>
      private const string DataSourceStatement = @"
         BookingSheetProductGroup
            left outer join BookingSheetOrderRow
              on BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
             and BookingSheetOrderRow.BSPG_ID = BookingSheetProductGroup.BSPG_ID";
      private const string FinalBookingSheetProductGroupStatement = @"
         and BookingSheetProductGroup.BS_ID = @bookingSheetId";
      /// <summary>
      /// A group passes if it already has an order row in this order, or if one of its products has
      /// a packaging unit named like the group's unit.
      /// </summary>
      private const string OnlyGroupContainsAtLeastOneProductWithGroupUnitStatement = @"
         and (   BookingSheetOrderRow.BSPG_ID is not null
              or exists (select 1
                           from BookingSheetProductAssignment
                            join ProdPackU
                              on ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID 
                             and ProdPackU.PPU_Name = BookingSheetProductGroup.BSPG_PackagingUnit
                          where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID)
             )";
      /// <summary>
      /// This is ANDed with the previous condition, so a group with no order row must also have a
      /// product whose assignment unit matches a product unit or is null.
      /// </summary>
      private const string OnlyGroupContainsAtLeastOneProductStatement = @"
         and (   BookingSheetOrderRow.BSPG_ID is not null
              or exists (select 1
                           from BookingSheetProductAssignment
                             join ProdPackU
                               on ProdPackU.PRD_ID = BookingSheetProductAssignment.PRD_ID                             
                          where BookingSheetProductAssignment.BSPG_ID = BookingSheetProductGroup.BSPG_ID
                            and (   BookingSheetProductAssignment.BSPA_PackagingUnit = ProdPackU.PPU_Name
                                 or BookingSheetProductAssignment.BSPA_PackagingUnit is null))
              )";

      private readonly FinalOfficialBookingSheetOrder _finalOfficialBookingSheetOrder;

      internal FinalOfficialBookingSheetOrderProductGroupCollection(FinalOfficialBookingSheetOrder finalOfficialBookingSheetOrder) 
         : base("DISTINCT BookingSheetProductGroup.BSPG_ID",
                DataSourceStatement,
                FinalBookingSheetProductGroupStatement + OnlyGroupContainsAtLeastOneProductWithGroupUnitStatement + OnlyGroupContainsAtLeastOneProductStatement,
                new DbIntParameter("bookingSheetOrderId", finalOfficialBookingSheetOrder.BookingSheetOrderInternalId),
                new DbIntParameter("bookingSheetId", finalOfficialBookingSheetOrder.BookingSheetDefinition.BookingSheetDefinitionInternalId))
      {
         _finalOfficialBookingSheetOrder = finalOfficialBookingSheetOrder;
         // Sorts ascending by the smallest BSPA_SeqNo among the group's assignments, so a group
         // whose assignments hold sequence numbers 3 and 7 sorts by 3.
         SetItemsOrder(new SortingDescription(@"(select min(BSPA_SeqNo) from BookingSheetProductAssignment where BSPG_ID = BookingSheetProductGroup.BSPG_ID)", SortingDirection.Ascending));
      }

      public IEnumerable<int> LoadItems(FinalBookingSheetOrderProductGroupCollectionFilterBuilder filterBuilder)
      {
         // The filter parameters must be set before base.LoadItems runs, because that call uses
         // the same builder.
         filterBuilder.SetFilterParameters(_finalOfficialBookingSheetOrder.Customer,
                                           _finalOfficialBookingSheetOrder.User,
                                           _finalOfficialBookingSheetOrder.BookingSheetDefinition.SalesTeam,
                                           _finalOfficialBookingSheetOrder.BookingSheetOrderInternalId);
         return base.LoadItems(filterBuilder);
      }

      public FinalOfficialBookingSheetOrderProductGroup GetFinalBookingSheetOrderProductGroup(int productGroupInternalId)
      {
         return GetObjectByInternalId(productGroupInternalId);
      }

      public FinalOfficialBookingSheetOrderProductGroup GetFinalBookingSheetOrderProductGroupAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      protected override FinalOfficialBookingSheetOrderProductGroup Load(int primaryKey)
      {
         // Each group gets a reference to the shared order object rather than reloading it.
         return new FinalOfficialBookingSheetOrderProductGroup(primaryKey, _finalOfficialBookingSheetOrder);
      }
   }
}
