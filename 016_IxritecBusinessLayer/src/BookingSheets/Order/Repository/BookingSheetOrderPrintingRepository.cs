/*
 * Rebuilds four printing tables (order header, product groups, products and product delivery
 * dates) from one booking sheet order, so that a print can read a flat copy of it. Each Save
 * overload handles a different order variant. Every one runs the same sequence inside one
 * ExecuteWithinTransaction lambda: empty all four tables, write a single header row, then walk the
 * product groups, writing a group row followed by that group's product rows and, for the two
 * official variants, their delivery date rows. For four variants the header is built from values
 * bound from the in-memory order, joined with the stored BookingSheet definition row; for two it
 * is copied in SQL from the stored BookingSheetOrderHeader row. Because the deletes have no
 * filter, the tables only ever hold the order printed last.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    using System;
    using System.Text;
    using System.Linq;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.BookingSheets.Definition;
    using Ixritec.BusinessLayer.Codelists;
    using Ixritec.BusinessLayer.Users;
    using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

    /// <summary>
    /// The class communicates with the data store to manage the <see cref="BookingSheetPrintingOrder"/>.
    /// </summary>
    internal class BookingSheetOrderPrintingRepository
    {

        /// <summary>
        /// The insert printingBookingSheetOrderHeaderView value.
        /// </summary>
        private const string InsertPrintingBookingSheetOrderHeaderViewStatement = @"
         insert into PrintingBookingSheetOrderHeaderView(
            ""Booking sheet internal id"" ,
            ""Booking sheet order header internal id"",
            ""Booking sheet order PO number"",
            ""Booking sheet definition name"",
            ""Booking sheet definition type"",
            ""Booking sheet order status"",
            ""Booking sheet datetime"",
            ""Customer internal id"",
            ""User internal id"",
            ""Customer contact name"",
            ""Customer contact signature"",
            ""Booking sheet codelist 1"",
            ""Booking sheet codelist 1 internal id"",
            ""Booking sheet codelist 2"",
            ""Booking sheet codelist 2 internal id"",
            ""Booking sheet codelist 3"",
            ""Booking sheet codelist 3 internal id"",
            ""Booking sheet codelist 4"",
            ""Booking sheet codelist 4 internal id"",
            ""Booking sheet codelist 5"",
            ""Booking sheet codelist 5 internal id"",
            ""Booking sheet codelist 6"",
            ""Booking sheet codelist 6 internal id"",
            ""Booking sheet reserved text"",
            ""Booking sheet reserved number"",
            ""Booking sheet reserved decimal number"",
            ""Booking sheet reserved text 2"",
            ""Booking sheet reserved number 2"",
            ""Booking sheet reserved decimal number 2"",
            ""Booking sheet order header codelist 1"",
            ""Booking sheet order header codelist 1 internal id"",
            ""Booking sheet order header codelist 2"",
            ""Booking sheet order header codelist 2 internal id"",
            ""Booking sheet order header codelist 3"",
            ""Booking sheet order header codelist 3 internal id"",
            ""Booking sheet order header codelist 4"",
            ""Booking sheet order header codelist 4 internal id"",
            ""Booking sheet order header codelist 5"",
            ""Booking sheet order header codelist 5 internal id"",
            ""Booking sheet order header codelist 6"",
            ""Booking sheet order header codelist 6 internal id"",
            ""Booking sheet order header reserved text"",
            ""Booking sheet order header reserved number"",
            ""Booking sheet order header reserved decimal number"",
            ""Booking sheet order header reserved text 2"",
            ""Booking sheet order header reserved number 2"",
            ""Booking sheet order header reserved decimal number 2"",
            ""Booking sheet order header note"",
            ""Booking sheet suggested value wo VAT"",
            ""Booking sheet final value wo VAT"" )
          select     
               @bsId,
               @bsOrderHeaderId,
               @bsOrderHeaderPONumber,
               BookingSheet.BS_Name as ""Booking sheet definition name"",
               BookingSheet.BS_IntType as ""Booking sheet definition type"",   
               @bsOrderStatus,
               @bsDatetime,
               @customerId,
               @userId,
               @customerContactName,
               @customerContactSignature,
               BookingSheetCodelist_CL1.CL_TParam as ""Booking sheet codelist 1"",
               cast(BookingSheetCodelist_CL1.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL1.CL_KEY as varchar(5)) as ""Booking sheet codelist 1 internal id"",
               BookingSheetCodelist_CL2.CL_TParam as ""Booking sheet codelist 2"",
               cast(BookingSheetCodelist_CL2.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL2.CL_KEY as varchar(5)) as ""Booking sheet codelist 2 internal id"",
               BookingSheetCodelist_CL3.CL_TParam as ""Booking sheet codelist 3"",
               cast(BookingSheetCodelist_CL3.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL3.CL_KEY as varchar(5)) as ""Booking sheet codelist 3 internal id"",
               BookingSheetCodelist_CL4.CL_TParam as ""Booking sheet codelist 4"",
               cast(BookingSheetCodelist_CL4.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL4.CL_KEY as varchar(5)) as ""Booking sheet codelist 4 internal id"",
               BookingSheetCodelist_CL5.CL_TParam as ""Booking sheet codelist 5"",
               cast(BookingSheetCodelist_CL5.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL5.CL_KEY as varchar(5)) as ""Booking sheet codelist 5 internal id"",
               BookingSheetCodelist_CL6.CL_TParam as ""Booking sheet codelist 6"",
               cast(BookingSheetCodelist_CL6.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL6.CL_KEY as varchar(5)) as ""Booking sheet codelist 6 internal id"",
               BookingSheet.BS_TReserved as ""Booking sheet reserved text"",
               BookingSheet.BS_LReserved as ""Booking sheet reserved number"",
               BookingSheet.BS_NReserved as ""Booking sheet reserved decimal number"",
               BookingSheet.BS_TReserved2 as ""Booking sheet reserved text 2"",
               BookingSheet.BS_LReserved2 as ""Booking sheet reserved number 2"",
               BookingSheet.BS_NReserved2 as ""Booking sheet reserved decimal number 2"",
               @bsOrderHeaderCodelist1,
               @bsOrderHeaderCodelist1Id,
               @bsOrderHeaderCodelist2,
               @bsOrderHeaderCodelist2Id,
               @bsOrderHeaderCodelist3,
               @bsOrderHeaderCodelist3Id,
               @bsOrderHeaderCodelist4,
               @bsOrderHeaderCodelist4Id,
               @bsOrderHeaderCodelist5,
               @bsOrderHeaderCodelist5Id,
               @bsOrderHeaderCodelist6,
               @bsOrderHeaderCodelist6Id,
               @bsOrderHeaderReservedText,
               @bsOrderHeaderReservedNumber,
               @bsOrderHeaderReservedDecimal,
               @bsOrderHeaderReservedText2,
               @bsOrderHeaderReservedNumber2,
               @bsOrderHeaderReservedDecimal2,
               @bsOrderHeaderNote,
               @bsOrderHeaderSuggestedTotal,
               @bsOrderHeaderFinalTotal
        from BookingSheet as BookingSheet
         left join Codelist as BookingSheetCodelist_CL1
                on     BookingSheetCodelist_CL1.CL_ID = @bsCodelist1
                   and BookingSheetCodelist_CL1.CL_KEY = BookingSheet.BS_CL1
         left join Codelist as BookingSheetCodelist_CL2
                on    BookingSheetCodelist_CL2.CL_ID = @bsCodelist2
                   and BookingSheetCodelist_CL2.CL_KEY = BookingSheet.BS_CL2
         left join Codelist as BookingSheetCodelist_CL3
                on    BookingSheetCodelist_CL3.CL_ID = @bsCodelist3
                  and BookingSheetCodelist_CL3.CL_KEY = BookingSheet.BS_CL3
         left join Codelist as BookingSheetCodelist_CL4
                on    BookingSheetCodelist_CL4.CL_ID = @bsCodelist4
                  and BookingSheetCodelist_CL4.CL_KEY = BookingSheet.BS_CL4
         left join Codelist as BookingSheetCodelist_CL5
                on    BookingSheetCodelist_CL5.CL_ID = @bsCodelist5
                  and BookingSheetCodelist_CL5.CL_KEY = BookingSheet.BS_CL5
         left join Codelist as BookingSheetCodelist_CL6
                on    BookingSheetCodelist_CL6.CL_ID = @bsCodelist6
                  and BookingSheetCodelist_CL6.CL_KEY = BookingSheet.BS_CL6  
          where BookingSheet.BS_ID = @bsDefinitionId";

        /// <summary>
        /// The insertPrintingFinalBookingSheetOrderHeaderView value.
        /// </summary>
        private const string InsertPrintingFinalBookingSheetOrderHeaderViewStatement = @"
         insert into PrintingBookingSheetOrderHeaderView(
            ""Booking sheet internal id"" ,
            ""Booking sheet order header internal id"",
            ""Booking sheet order PO number"",
            ""Booking sheet definition name"",
            ""Booking sheet definition type"",
            ""Booking sheet order status"",
            ""Booking sheet datetime"",
            ""Customer internal id"",
            ""User internal id"",
            ""Customer contact name"",
            ""Customer contact signature"",
            ""Booking sheet codelist 1"",
            ""Booking sheet codelist 1 internal id"",
            ""Booking sheet codelist 2"",
            ""Booking sheet codelist 2 internal id"",
            ""Booking sheet codelist 3"",
            ""Booking sheet codelist 3 internal id"",
            ""Booking sheet codelist 4"",
            ""Booking sheet codelist 4 internal id"",
            ""Booking sheet codelist 5"",
            ""Booking sheet codelist 5 internal id"",
            ""Booking sheet codelist 6"",
            ""Booking sheet codelist 6 internal id"",
            ""Booking sheet reserved text"",
            ""Booking sheet reserved number"",
            ""Booking sheet reserved decimal number"",
            ""Booking sheet reserved text 2"",
            ""Booking sheet reserved number 2"",
            ""Booking sheet reserved decimal number 2"",
            ""Booking sheet order header codelist 1"",
            ""Booking sheet order header codelist 1 internal id"",
            ""Booking sheet order header codelist 2"",
            ""Booking sheet order header codelist 2 internal id"",
            ""Booking sheet order header codelist 3"",
            ""Booking sheet order header codelist 3 internal id"",
            ""Booking sheet order header codelist 4"",
            ""Booking sheet order header codelist 4 internal id"",
            ""Booking sheet order header codelist 5"",
            ""Booking sheet order header codelist 5 internal id"",
            ""Booking sheet order header codelist 6"",
            ""Booking sheet order header codelist 6 internal id"",
            ""Booking sheet order header reserved text"",
            ""Booking sheet order header reserved number"",
            ""Booking sheet order header reserved decimal number"",
            ""Booking sheet order header reserved text 2"",
            ""Booking sheet order header reserved number 2"",
            ""Booking sheet order header reserved decimal number 2"",
            ""Booking sheet order header note"",
            ""Booking sheet suggested value wo VAT"" ,
            ""Booking sheet final value wo VAT"" )
      select 
            BookingSheetOrderHeader.BS_ID as ""Booking sheet internal id"",
            BookingSheetOrderHeader.BSOH_ID as ""Booking sheet order header internal id"",
            BookingSheetOrderHeader.BSOH_PONumber as ""Booking sheet order PO number"",
            BookingSheet.BS_Name as ""Booking sheet definition name"",
            BookingSheet.BS_IntType as ""Booking sheet definition type"",
            BookingSheetOrderHeader.BSOH_Status as ""Booking sheet order status"",
            case when BookingSheetOrderHeader.BSOH_Status = @bsStatusSuggested then BookingSheetOrderHeader.BSOH_DateSuggested
                 when BookingSheetOrderHeader.BSOH_Status = @bsStatusCancelled then BookingSheetOrderHeader.BSOH_DateCancelled
                 else BookingSheetOrderHeader.BSOH_DateConfirmed 
            end as ""Booking sheet datetime"",
            BookingSheetOrderHeader.CUS_ID as ""Customer internal id"",
            case when BookingSheetOrderHeader.BSOH_Status = @bsStatusSuggested then BookingSheetOrderHeader.BSOH_SuggestedBy
                 when BookingSheetOrderHeader.BSOH_Status = @bsStatusCancelled then BookingSheetOrderHeader.BSOH_CancelledBy
                  else BookingSheetOrderHeader.BSOH_ConfirmedBy 
            end as ""User internal id"",
            BookingSheetOrderHeader.BSOH_ContactName as ""Customer contact name"",
            BookingSheetOrderHeader.BSOH_ContactSignature as ""Customer contact signature"",
            BookingSheetCodelist_CL1.CL_TParam as ""Booking sheet codelist 1"",
            cast(BookingSheetCodelist_CL1.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL1.CL_KEY as varchar(5)) as ""Booking sheet codelist 1 internal id"",
            BookingSheetCodelist_CL2.CL_TParam as ""Booking sheet codelist 2"",
            cast(BookingSheetCodelist_CL2.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL2.CL_KEY as varchar(5)) as ""Booking sheet codelist 2 internal id"",
            BookingSheetCodelist_CL3.CL_TParam as ""Booking sheet codelist 3"",
            cast(BookingSheetCodelist_CL3.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL3.CL_KEY as varchar(5)) as ""Booking sheet codelist 3 internal id"",
            BookingSheetCodelist_CL4.CL_TParam as ""Booking sheet codelist 4"",
            cast(BookingSheetCodelist_CL4.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL4.CL_KEY as varchar(5)) as ""Booking sheet codelist 4 internal id"",
            BookingSheetCodelist_CL5.CL_TParam as ""Booking sheet codelist 5"",
            cast(BookingSheetCodelist_CL5.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL5.CL_KEY as varchar(5)) as ""Booking sheet codelist 5 internal id"",
            BookingSheetCodelist_CL6.CL_TParam as ""Booking sheet codelist 6"",
            cast(BookingSheetCodelist_CL6.CL_ID as varchar(5)) || '_' || cast(BookingSheetCodelist_CL6.CL_KEY as varchar(5)) as ""Booking sheet codelist 6 internal id"",
            BookingSheet.BS_TReserved as ""Booking sheet reserved text"",
            BookingSheet.BS_LReserved as ""Booking sheet reserved number"",
            BookingSheet.BS_NReserved as ""Booking sheet reserved decimal number"",
            BookingSheet.BS_TReserved2 as ""Booking sheet reserved text 2"",
            BookingSheet.BS_LReserved2 as ""Booking sheet reserved number 2"",
            BookingSheet.BS_NReserved2 as ""Booking sheet reserved decimal number 2"",
            BookingSheetOrderHeaderCodelist_CL1.CL_TParam as ""Booking sheet order header codelist 1"",
            cast(BookingSheetOrderHeaderCodelist_CL1.CL_ID as varchar(5)) || '_' || cast(BookingSheetOrderHeaderCodelist_CL1.CL_KEY as varchar(5)) as ""Booking sheet order header codelist 1 internal id"",
            BookingSheetOrderHeaderCodelist_CL2.CL_TParam as ""Booking sheet order header codelist 2"",
            cast(BookingSheetOrderHeaderCodelist_CL2.CL_ID as varchar(5)) || '_' || cast(BookingSheetOrderHeaderCodelist_CL2.CL_KEY as varchar(5)) as ""Booking sheet order header codelist 2 internal id"",
            BookingSheetOrderHeaderCodelist_CL3.CL_TParam as ""Booking sheet order header codelist 3"",
            cast(BookingSheetOrderHeaderCodelist_CL3.CL_ID as varchar(5)) || '_' || cast(BookingSheetOrderHeaderCodelist_CL3.CL_KEY as varchar(5)) as ""Booking sheet order header codelist 3 internal id"",
            BookingSheetOrderHeaderCodelist_CL4.CL_TParam as ""Booking sheet order header codelist 4"",
            cast(BookingSheetOrderHeaderCodelist_CL4.CL_ID as varchar(5)) || '_' || cast(BookingSheetOrderHeaderCodelist_CL4.CL_KEY as varchar(5)) as ""Booking sheet order header codelist 4 internal id"",
            BookingSheetOrderHeaderCodelist_CL5.CL_TParam as ""Booking sheet order header codelist 5"",
            cast(BookingSheetOrderHeaderCodelist_CL5.CL_ID as varchar(5)) || '_' || cast(BookingSheetOrderHeaderCodelist_CL5.CL_KEY as varchar(5)) as ""Booking sheet order header codelist 5 internal id"",
            BookingSheetOrderHeaderCodelist_CL6.CL_TParam as ""Booking sheet order header codelist 6"",
            cast(BookingSheetOrderHeaderCodelist_CL6.CL_ID as varchar(5)) || '_' || cast(BookingSheetOrderHeaderCodelist_CL6.CL_KEY as varchar(5)) as ""Booking sheet order header codelist 6 internal id"",
            BookingSheetOrderHeader.BSOH_TReserved as ""Booking sheet order header reserved text"",
            BookingSheetOrderHeader.BSOH_LReserved as ""Booking sheet order header reserved number"",
            BookingSheetOrderHeader.BSOH_NReserved as ""Booking sheet order header reserved decimal number"",
            BookingSheetOrderHeader.BSOH_TReserved2 as ""Booking sheet order header reserved text 2"",
            BookingSheetOrderHeader.BSOH_LReserved2 as ""Booking sheet order header reserved number 2"",
            BookingSheetOrderHeader.BSOH_NReserved2 as ""Booking sheet order header reserved decimal number 2"",
            BookingSheetOrderHeader.BSOH_Note as ""Booking sheet order header note"",
            BookingSheetOrderHeader.BSOH_SuggestedTotal as ""Booking sheet suggested value wo VAT"",
            BookingSheetOrderHeader.BSOH_FinalTotal as ""Booking sheet final value wo VAT""
     from BookingSheetOrderHeader as BookingSheetOrderHeader
      join BookingSheet as BookingSheet
         on     BookingSheet.BS_ID = BookingSheetOrderHeader.BS_ID
      left join Codelist as BookingSheetCodelist_CL1
         on     BookingSheetCodelist_CL1.CL_ID = @bsCodelist1
           and BookingSheetCodelist_CL1.CL_KEY = BookingSheet.BS_CL1
      left join Codelist as BookingSheetCodelist_CL2
             on    BookingSheetCodelist_CL2.CL_ID = @bsCodelist2
                and BookingSheetCodelist_CL2.CL_KEY = BookingSheet.BS_CL2
      left join Codelist as BookingSheetCodelist_CL3
             on    BookingSheetCodelist_CL3.CL_ID = @bsCodelist3
               and BookingSheetCodelist_CL3.CL_KEY = BookingSheet.BS_CL3
      left join Codelist as BookingSheetCodelist_CL4
             on    BookingSheetCodelist_CL4.CL_ID = @bsCodelist4
               and BookingSheetCodelist_CL4.CL_KEY = BookingSheet.BS_CL4
      left join Codelist as BookingSheetCodelist_CL5
             on    BookingSheetCodelist_CL5.CL_ID = @bsCodelist5
               and BookingSheetCodelist_CL5.CL_KEY = BookingSheet.BS_CL5
      left join Codelist as BookingSheetCodelist_CL6
             on    BookingSheetCodelist_CL6.CL_ID = @bsCodelist6
               and BookingSheetCodelist_CL6.CL_KEY = BookingSheet.BS_CL6
      left join Codelist as BookingSheetOrderHeaderCodelist_CL1
             on     BookingSheetOrderHeaderCodelist_CL1.CL_ID = @bsCodelist1
                and BookingSheetOrderHeaderCodelist_CL1.CL_KEY = BookingSheetOrderHeader.BSOH_CL1
      left join Codelist as BookingSheetOrderHeaderCodelist_CL2
             on    BookingSheetOrderHeaderCodelist_CL2.CL_ID = @bsCodelist2
                and BookingSheetOrderHeaderCodelist_CL2.CL_KEY = BookingSheetOrderHeader.BSOH_CL2
      left join Codelist as BookingSheetOrderHeaderCodelist_CL3
             on    BookingSheetOrderHeaderCodelist_CL3.CL_ID = @bsCodelist3
               and BookingSheetOrderHeaderCodelist_CL3.CL_KEY = BookingSheetOrderHeader.BSOH_CL3
      left join Codelist as BookingSheetOrderHeaderCodelist_CL4
             on    BookingSheetOrderHeaderCodelist_CL4.CL_ID = @bsCodelist4
               and BookingSheetOrderHeaderCodelist_CL4.CL_KEY = BookingSheetOrderHeader.BSOH_CL4
      left join Codelist as BookingSheetOrderHeaderCodelist_CL5
             on    BookingSheetOrderHeaderCodelist_CL5.CL_ID = @bsCodelist5
               and BookingSheetOrderHeaderCodelist_CL5.CL_KEY = BookingSheetOrderHeader.BSOH_CL5
      left join Codelist as BookingSheetOrderHeaderCodelist_CL6
             on    BookingSheetOrderHeaderCodelist_CL6.CL_ID = @bsCodelist6
               and BookingSheetOrderHeaderCodelist_CL6.CL_KEY = BookingSheetOrderHeader.BSOH_CL6
       where BookingSheetOrderHeader.BSOH_ID = @bsOrderHeaderId";


        /// <summary>
        /// The insert printingBookingSheetGroupsView value.
        /// </summary>
        private const string InsertPrintingBookingSheetGroupsViewStatement = @"
         insert into ""PrintingBookingSheetGroupsView""(
            ""Booking sheet order header internal id"",
            ""Booking sheet product group internal id"",
            ""Quantity"",
            ""Discount value"",
            ""Joined group id"",
            ""Unit"",
            ""Booking sheet product group codelist 1"",
            ""Booking sheet product group codelist 1 internal id"",
            ""Booking sheet product group codelist 2"",
            ""Booking sheet product group codelist 2 internal id"",
            ""Booking sheet product group codelist 3"",
            ""Booking sheet product group codelist 3 internal id"",
            ""Booking sheet product group codelist 4"",
            ""Booking sheet product group codelist 4 internal id"",
            ""Booking sheet product group codelist 5"",
            ""Booking sheet product group codelist 5 internal id"",
            ""Booking sheet product group codelist 6"",
            ""Booking sheet product group codelist 6 internal id"",
            ""Booking sheet product group reserved text"",
            ""Booking sheet product group reserved number"",
            ""Booking sheet product group reserved decimal number"",
            ""Booking sheet product group reserved text 2"",
            ""Booking sheet product group reserved number 2"",
            ""Booking sheet product group reserved decimal number 2"")
         values (
               @headerId,
               @productGroupId,
               @quantity,
               @discountValue,
               @joinedGroupId,
               @unit,
               @bsProductGroupCodelist1,
               @bsProductGroupCodelist1Id,
               @bsProductGroupCodelist2,
               @bsProductGroupCodelist2Id,
               @bsProductGroupCodelist3,
               @bsProductGroupCodelist3Id,
               @bsProductGroupCodelist4,
               @bsProductGroupCodelist4Id,
               @bsProductGroupCodelist5,
               @bsProductGroupCodelist5Id,
               @bsProductGroupCodelist6,
               @bsProductGroupCodelist6Id,
               @bsProductGroupReservedText,
               @bsProductGroupReservedNumber,
               @bsProductGroupReservedDecimal,
               @bsProductGroupReservedText2,
               @bsProductGroupReservedNumber2,
               @bsProductGroupReservedDecimal2)";


        /// <summary>
        /// The insert printingBookingSheetProductsView value.
        /// </summary>
        private const string InsertPrintingBookingSheetProductsViewStatement = @"
         insert into PrintingBookingSheetProductsView(
            ""Booking sheet order header internal id"",
            ""Booking sheet product group internal id"",
            ""Product internal id"",
            ""Booking sheet product name"",
            ""Booking sheet product long name"",
            ""Booking sheet suggested ordered quantity"",
            ""Booking sheet final ordered quantity"",
            ""Quantity"",
            ""Packaging unit"",
            ""Suggested discount value"",
            ""Final discount value"",
            ""Discount value"",
            ""Date of payment"",
            ""Booking sheet order item codelist 1"",
            ""Booking sheet order item codelist 1 internal id"",
            ""Booking sheet order item codelist 2"",
            ""Booking sheet order item codelist 2 internal id"",
            ""Booking sheet order item codelist 3"",
            ""Booking sheet order item codelist 3 internal id"",
            ""Booking sheet order item codelist 4"",
            ""Booking sheet order item codelist 4 internal id"",
            ""Booking sheet order item codelist 5"",
            ""Booking sheet order item codelist 5 internal id"",
            ""Booking sheet order item codelist 6"",
            ""Booking sheet order item codelist 6 internal id"",
            ""Booking sheet order item reserved text"",
            ""Booking sheet order item reserved number"",
            ""Booking sheet order item reserved decimal number"",
            ""Booking sheet order item reserved text 2"",
            ""Booking sheet order item reserved number 2"",
            ""Booking sheet order item reserved decimal number 2"",
            ""Price per each"",
            ""Booking sheet item suggested value wo VAT"",
            ""Booking sheet item final value wo VAT"")
         values (
               @headerId,
               @productGroupId,
               @productId,
               @bsProductName,
               @bsProductLongName,
               @suggestedQty,
               @finalQty,
               @qty,
               @packagingUnit,
               @suggestedDiscountValue,
               @finalDiscountValue,
               @discountValue,
               @dateOfPayment,
               @bsOrderItemCodelist1,
               @bsOrderItemCodelist1Id,
               @bsOrderItemCodelist2,
               @bsOrderItemCodelist2Id,
               @bsOrderItemCodelist3,
               @bsOrderItemCodelist3Id,
               @bsOrderItemCodelist4,
               @bsOrderItemCodelist4Id,
               @bsOrderItemCodelist5,
               @bsOrderItemCodelist5Id,
               @bsOrderItemCodelist6,
               @bsOrderItemCodelist6Id,
               @bsOrderItemReservedText,
               @bsOrderItemReservedNumber,
               @bsOrderItemReservedDecimal,
               @bsOrderItemReservedText2,
               @bsOrderItemReservedNumber2,
               @bsOrderItemReservedDecimal2,
               @bsOrderItemPricePerEach,
               @bsOrderItemSuggestedValueWoVAT,
               @bsOrderItemFinalValueWoVAT)";

        /// <summary>
        /// The insertPrintingBookingSheetProductDeliveryDatesView value.
        /// </summary>
        private const string InsertPrintingBookingSheetProductDeliveryDatesViewStatement = @"
         insert into PrintingBookingSheetProductDeliveryDatesView(
            ""Booking sheet order header internal id"",
            ""Booking sheet product group internal id"",
            ""Product internal id"",
            ""Booking sheet order row delivery date internal id"",
            ""Quantity"",
            ""Delivery date"")
         values (
            @headerId,
            @productGroupId,
            @productId,
            @orderRowDeliveryDateId,
            @qty,
            @deliveryDate)";

        /// <summary>
        /// The deletePrintingBookingSheetOrderHeaderView value.
        /// </summary>
        private const string DeletePrintingBookingSheetOrderHeaderViewStatement = @"
          delete from PrintingBookingSheetOrderHeaderView";

        /// <summary>
        /// The deletePrintingBookingSheetGroupsView value.
        /// </summary>
        private const string DeletePrintingBookingSheetGroupsViewStatement = @"
         delete from PrintingBookingSheetGroupsView";

        /// <summary>
        /// The deletePrintingBookingSheetProductsView value.
        /// </summary>
        private const string DeletePrintingBookingSheetProductsViewStatement = @"
         delete from PrintingBookingSheetProductsView";

        /// <summary>
        /// The deletePrintingBookingSheetProductDeliveryDatesView value.
        /// </summary>
        private const string DeletePrintingBookingSheetProductDeliveryDatesViewStatement = @"
         delete from PrintingBookingSheetProductDeliveryDatesView";


        /// <summary>
        /// Saves the printing of <paramref name="officialBookingSheetOrder" /> regards to the <paramref name="activity" />.
        /// </summary>
        /// <param name="officialBookingSheetOrder">
        /// The <see cref="OfficialBookingSheetOrder" /> object which containes informations about <see cref="OfficialBookingSheetOrder" />.
        /// </param>
        /// <param name="activity">
        /// The <see cref="CustomerActivity" /> object in which context the print move.
        /// </param>
        internal void Save(OfficialBookingSheetOrder officialBookingSheetOrder, CustomerActivity activity)
        {
            // The whole print runs inside the lambda handed to ExecuteWithinTransaction, so the
            // clearing deletes and every insert below are issued through one transaction call. Any
            // new write for this print belongs inside the lambda so that it stays part of the same
            // unit.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Header id that ties every row of this print together; the header row stores it
                // as its internal id, and each group, product and delivery date row repeats it in
                // its header id column.
                int bookingSheetOrderInternalId;
                // An order that already has an internal id keeps it; otherwise a fresh id for the
                // BookingSheetOrder table is drawn through the user's device. Because ??
                // short-circuits, activity.User is only read when the order has no id. The id is
                // fixed before the tables are cleared and is used only for the printing rows; it
                // is not written back to the order.
                bookingSheetOrderInternalId = officialBookingSheetOrder.BookingSheetOrderInternalId ?? GetBookingSheetOrderInternalId(activity.User);
                // Empties all four printing tables before anything is written, so rows from an
                // earlier print never mix with this one. The call has to stay ahead of SaveHeader,
                // or it would delete the header just written.
                DeleteBookingSheetOrder();
                // Header row for an official order. The status is Final only when FinalizedDate is
                // set; otherwise the status and datetime columns are both null. The user falls
                // back to activity.User when FinalizedBy is null, and the suggested and confirmed
                // order values go unchanged into the two total columns. Definition name, type,
                // definition codelists and definition reserved fields are filled in SQL from the
                // BookingSheet row.
                SaveHeader(officialBookingSheetOrder.BookingSheetInternalId,
                                            bookingSheetOrderInternalId,
                                            officialBookingSheetOrder.BookingSheetPONumber,
                                            officialBookingSheetOrder,
                                            officialBookingSheetOrder.Codelist1Value,
                                            officialBookingSheetOrder.Codelist2Value,
                                            officialBookingSheetOrder.Codelist3Value,
                                            officialBookingSheetOrder.Codelist4Value,
                                            officialBookingSheetOrder.Codelist5Value,
                                            officialBookingSheetOrder.Codelist6Value,
                                            officialBookingSheetOrder.TextField,
                                            officialBookingSheetOrder.IntegerField,
                                            officialBookingSheetOrder.DecimalField,
                                            officialBookingSheetOrder.TextField2,
                                            officialBookingSheetOrder.IntegerField2,
                                            officialBookingSheetOrder.DecimalField2,
                                            officialBookingSheetOrder.FinalizedBy ?? activity.User,
                                            officialBookingSheetOrder.ContactName,
                                            officialBookingSheetOrder.ContactSignature,
                                            officialBookingSheetOrder.FinalizedDate,
                                            officialBookingSheetOrder.FinalizedDate != null ? (BookingSheetOrderStatus?)BookingSheetOrderStatus.Final : null,
                                            officialBookingSheetOrder.Note,
                                            officialBookingSheetOrder.SuggestedValue,
                                            officialBookingSheetOrder.ConfirmedValue);

                // Product groups are loaded lazily: LoadItems runs only when the collection is not
                // loaded yet, so a collection already in memory is printed exactly as it is held,
                // including any unsaved edits.
                if (!officialBookingSheetOrder.ProductGroups.IsLoaded)
                    officialBookingSheetOrder.ProductGroups.LoadItems();

                // One generator serves every group of this print. Each group's GroupsId goes
                // through GenerateFromGuid, and the resulting string is stored as the joined group
                // id of that group's row.
                var idGeneratror = new BookingSheetGroupsIdGenerator();

                // Only FilledProductGroups are printed. For each one, the group row is written
                // first and its product rows after it, all keyed by the same header id and the
                // group's ProductGroupInternalId.
                foreach (var bookingSheetProductGroup in officialBookingSheetOrder.ProductGroups.FilledProductGroups)
                {
                    // The group's official product list is loaded on demand before its products
                    // are read below.
                    if (!bookingSheetProductGroup.OfficialBookingSheetOrderProducts.IsLoaded)
                        bookingSheetProductGroup.OfficialBookingSheetOrderProducts.LoadItems();

                    // Group row for the official variant: quantity is the group's SumConfirmedQty
                    // and discount its ConfirmedRebate. This path never falls back to suggested
                    // figures.
                    InsertBookingSheetOrderRow(
                        bookingSheetOrderInternalId,
                        bookingSheetProductGroup,
                        bookingSheetProductGroup.SumConfirmedQty,
                        bookingSheetProductGroup.ConfirmedRebate,
                        idGeneratror.GenerateFromGuid(bookingSheetProductGroup.GroupsId));

                    // Only the group's FilledProducts become product rows; each is followed by its
                    // own delivery date rows before the next product is written.
                    foreach (var bookingSheetOrderItem in bookingSheetProductGroup.OfficialBookingSheetOrderProducts.FilledProducts)
                    {
                        // Official products have no suggested figures here. Suggested quantity and
                        // suggested discount are written as null; final quantity and quantity both
                        // get ConfirmedQty; final discount and discount both get ConfirmedRebate;
                        // the payment date is null. Unit.Name is dereferenced, so every filled
                        // product needs a Unit.
                        InsertBookingSheetOrderRow(
                            bookingSheetOrderInternalId,
                            bookingSheetProductGroup.ProductGroupInternalId,
                            null,
                            bookingSheetOrderItem.ConfirmedQty,
                            bookingSheetOrderItem.ConfirmedQty,
                            null,
                            bookingSheetOrderItem.ConfirmedRebate,
                            null,
                            bookingSheetOrderItem.Unit.Name,
                            bookingSheetOrderItem.ConfirmedRebate,
                            bookingSheetOrderItem);

                        // Delivery dates are loaded on demand for each product, after that
                        // product's row has been written.
                        if (!bookingSheetOrderItem.DeliveryDates.IsLoaded)
                            bookingSheetOrderItem.DeliveryDates.LoadItems();

                        // Only FilledDeliveryDates that carry a Date become rows; a date without a
                        // Date value is skipped. A missing Quantity is written as 0, e.g. a date
                        // of the 5th with quantity null prints as 5th, 0.
                        foreach (BookingSheetDeliveryDate date in bookingSheetOrderItem.DeliveryDates.FilledDeliveryDates)
                            if (date.Date != null)
                                InsertBookingSheetOrderRowDelDate(
                                    bookingSheetOrderInternalId, 
                                    bookingSheetProductGroup.ProductGroupInternalId,
                                    date.DeliveryDateInternalId, 
                                    bookingSheetOrderItem, 
                                    date.Date.Value, 
                                    date.Quantity ?? 0);
                    }
                }

                // Ends the lambda with no value; the print is complete once the last delivery date
                // row of the last group is inserted.
                return;
            }); 
        }


        /// <summary>
        /// Saves the printing of <paramref name="suggestedBookingSheetOrder" /> regards to the <paramref name="activity" />.
        /// </summary>
        /// <param name="suggestedBookingSheetOrder">
        /// The <see cref="SuggestedBookingSheetOrder" /> object which containes informations about <see cref="SuggestedBookingSheetOrder" />.
        /// </param>
        /// <param name="activity">
        /// The <see cref="CustomerActivity" /> object in which context the print move.
        /// </param>
        internal void Save(SuggestedBookingSheetOrder suggestedBookingSheetOrder, CustomerActivity activity)
        {
            // Same pattern as the official save: the clearing deletes and every insert for this
            // suggested order run inside one ExecuteWithinTransaction lambda.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {

                // Header id shared by every row of this print, set once before the tables are
                // cleared.
                int bookingSheetOrderInternalId;
                // Reuses the order's internal id when present; otherwise draws the next
                // BookingSheetOrder id from the user's device. activity.User is read only in the
                // fallback.
                bookingSheetOrderInternalId = suggestedBookingSheetOrder.BookingSheetOrderInternalId ?? GetBookingSheetOrderInternalId(activity.User);
                // Empties every printing table, so only this suggested order is left to print; it
                // must run before the header insert.
                DeleteBookingSheetOrder();
                // Header for a suggested order. The user is always activity.User and the datetime
                // is SuggestedDate. The status is Suggested only when that date is set; otherwise
                // the status and datetime columns are both null. Both order values go into the
                // suggested and final total columns unchanged.
                SaveHeader(suggestedBookingSheetOrder.BookingSheetInternalId,
                                            bookingSheetOrderInternalId,
                                            suggestedBookingSheetOrder.BookingSheetPONumber,
                                            suggestedBookingSheetOrder,
                                            suggestedBookingSheetOrder.Codelist1Value,
                                            suggestedBookingSheetOrder.Codelist2Value,
                                            suggestedBookingSheetOrder.Codelist3Value,
                                            suggestedBookingSheetOrder.Codelist4Value,
                                            suggestedBookingSheetOrder.Codelist5Value,
                                            suggestedBookingSheetOrder.Codelist6Value,
                                            suggestedBookingSheetOrder.TextField,
                                            suggestedBookingSheetOrder.IntegerField,
                                            suggestedBookingSheetOrder.DecimalField,
                                            suggestedBookingSheetOrder.TextField2,
                                            suggestedBookingSheetOrder.IntegerField2,
                                            suggestedBookingSheetOrder.DecimalField2,
                                            activity.User,
                                            suggestedBookingSheetOrder.ContactName,
                                            suggestedBookingSheetOrder.ContactSignature,
                                            suggestedBookingSheetOrder.SuggestedDate,
                                            suggestedBookingSheetOrder.SuggestedDate != null ? (BookingSheetOrderStatus?)BookingSheetOrderStatus.Suggested : null,
                                            suggestedBookingSheetOrder.Note,
                                            suggestedBookingSheetOrder.SuggestedValue,
                                            suggestedBookingSheetOrder.ConfirmedValue);

                // Loads the product groups only if they are not in memory yet; an already loaded
                // collection is printed as held.
                if (!suggestedBookingSheetOrder.ProductGroups.IsLoaded)
                    suggestedBookingSheetOrder.ProductGroups.LoadItems();

                // One generator for all groups of this print; it turns each GroupsId into the
                // joined group id string of the group row.
                var idGeneratror = new BookingSheetGroupsIdGenerator();

                // Walks only FilledProductGroups; each yields one group row followed by the rows
                // of its filled suggested products.
                foreach (var bookingSheetProductGroup in suggestedBookingSheetOrder.ProductGroups.FilledProductGroups)
                {
                    // The group's suggested product list is loaded on demand before its products
                    // are iterated.
                    if (!bookingSheetProductGroup.SuggestedBookingSheetOrderProducts.IsLoaded)
                        bookingSheetProductGroup.SuggestedBookingSheetOrderProducts.LoadItems();

                    // The order-level ConfirmedRebate, not the group's, picks which figures the
                    // group row carries. When it is null the row gets SumSuggestedQty and
                    // SuggestedRebate; otherwise SumConfirmedQty and ConfirmedRebate. Example:
                    // ConfirmedRebate null, SumSuggestedQty 12 and SumConfirmedQty 9 print a
                    // quantity of 12.
                    InsertBookingSheetOrderRow(
                        bookingSheetOrderInternalId,
                        bookingSheetProductGroup,
                        suggestedBookingSheetOrder.ConfirmedRebate == null ? bookingSheetProductGroup.SumSuggestedQty : bookingSheetProductGroup.SumConfirmedQty,
                        suggestedBookingSheetOrder.ConfirmedRebate == null ? bookingSheetProductGroup.SuggestedRebate : bookingSheetProductGroup.ConfirmedRebate,
                        idGeneratror.GenerateFromGuid(bookingSheetProductGroup.GroupsId));

                    // Each filled suggested product of the group becomes one product row. No
                    // delivery dates are written in this variant.
                    foreach (var bookingSheetOrderItem in bookingSheetProductGroup.SuggestedBookingSheetOrderProducts.FilledProducts)
                    {
                        // Both suggested and confirmed figures always go into their own columns,
                        // while quantity and discount follow the same order-level ConfirmedRebate
                        // test as the group row. For example, with it set, SuggestedQty 5 and
                        // ConfirmedQty 4, the quantity column gets 4, and with it null it gets 5.
                        // The payment date is null, and Unit.Name requires every product to have a
                        // Unit.
                        InsertBookingSheetOrderRow(
                            bookingSheetOrderInternalId,
                            bookingSheetProductGroup.ProductGroupInternalId,
                            bookingSheetOrderItem.SuggestedQty,
                            bookingSheetOrderItem.ConfirmedQty,
                            suggestedBookingSheetOrder.ConfirmedRebate == null ? bookingSheetOrderItem.SuggestedQty : bookingSheetOrderItem.ConfirmedQty,
                            bookingSheetOrderItem.SuggestedRebate,
                            bookingSheetOrderItem.ConfirmedRebate,
                            null,
                            bookingSheetOrderItem.Unit.Name,
                            suggestedBookingSheetOrder.ConfirmedRebate == null ? bookingSheetOrderItem.SuggestedRebate : bookingSheetOrderItem.ConfirmedRebate,
                            bookingSheetOrderItem);
                    }
                }

                // Ends the lambda once the last product row of the last group is written.
                return;
            });
        }

        /// <summary>
        /// Saves the printing of <paramref name="finalConfirmedSuggestedBookingSheetOrder" />.
        /// </summary>
        /// <param name="finalConfirmedSuggestedBookingSheetOrder">
        /// The <see cref="FinalConfirmedSuggestedBookingSheetOrder" /> object which containes informations about <see cref="FinalConfirmedSuggestedBookingSheetOrder" />.
        /// </param>
        internal void Save(FinalConfirmedSuggestedBookingSheetOrder finalConfirmedSuggestedBookingSheetOrder)
        {
            // This variant takes no activity and copies its header from the stored order header
            // row. The order must therefore already carry a BookingSheetOrderInternalId; every
            // .Value on it below throws InvalidOperationException when it is null.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Clears all four printing tables first, so the SQL copy below lands in empty
                // tables.
                DeleteBookingSheetOrder();
                // Header row copied from BookingSheetOrderHeader by SQL. The user and datetime
                // columns are chosen there from the stored status, not from anything held in
                // memory.
                SaveFinalHeader(finalConfirmedSuggestedBookingSheetOrder);

                // Group collection built for this order. Unlike the lazily loaded collections of
                // the other saves, it is filled below through LoadItems with an explicit filter.
                var finalOfficialBookingSheetOrderProductGroupCollection = new FinalConfirmedSuggestedBookingSheetOrderProductGroupCollection(finalConfirmedSuggestedBookingSheetOrder);

                // Filter builder for the groups; whatever filter is set on it decides which groups
                // LoadItems brings back.
                var finalBookingSheetOrderProductGroupCollectionFilterBuilder = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
                // An order-level ConfirmedRebate marks the suggested order as confirmed. This flag
                // then picks the confirmed or suggested figures for the group filter, the group
                // quantities and discounts, and the product quantities and discounts below.
                bool confirmededSuggested = finalConfirmedSuggestedBookingSheetOrder.ConfirmedRebate != null;

                // Restricts groups to those filled on the chosen side: Confirmed when the flag is
                // set, Suggested otherwise.
                finalBookingSheetOrderProductGroupCollectionFilterBuilder.FilterFilledBookingSheetProductGroupsOnly(confirmededSuggested ?
                    FilteredBookingSheetOrderProductsOnly.Confirmed : FilteredBookingSheetOrderProductsOnly.Suggested);

                // Loads the filtered groups; the foreach below walks exactly what this call
                // returns.
                finalOfficialBookingSheetOrderProductGroupCollection.LoadItems(finalBookingSheetOrderProductGroupCollectionFilterBuilder);

                // One generator for all groups of this print, turning each GroupsId into the group
                // row's joined group id.
                var idGeneratror = new BookingSheetGroupsIdGenerator();

                // Every loaded group yields one group row followed by the rows of its products
                // filtered on the same side.
                foreach (FinalConfirmedSuggestedBookingSheetOrderProductGroup finalBookingSheetOrderProductGroup in finalOfficialBookingSheetOrderProductGroupCollection)
                {
                    var finalBookingSheetOrderProductCollectionFilterBuilder = new FinalBookingSheetOrderProductCollectionFilterBuilder();
                    if (confirmededSuggested)
                        finalBookingSheetOrderProductGroupCollectionFilterBuilder.FilterFilledBookingSheetProductGroupsOnly(FilteredBookingSheetOrderProductsOnly.Confirmed);
                    else
                        finalBookingSheetOrderProductGroupCollectionFilterBuilder.FilterFilledBookingSheetProductGroupsOnly(FilteredBookingSheetOrderProductsOnly.Suggested);
                    finalBookingSheetOrderProductGroup.FinalConfirmedSuggestedBookingSheetOrderProducts.LoadItems(finalBookingSheetOrderProductCollectionFilterBuilder);

                    // Group row: with the flag set it carries SumConfirmedQty and ConfirmedRebate,
                    // otherwise SumSuggestedQty and SuggestedRebate. The header id comes straight
                    // from the order's stored internal id.
                    InsertBookingSheetOrderRow(
                        finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value,
                        finalBookingSheetOrderProductGroup,
                        confirmededSuggested ? finalBookingSheetOrderProductGroup.SumConfirmedQty : finalBookingSheetOrderProductGroup.SumSuggestedQty,
                        confirmededSuggested ? finalBookingSheetOrderProductGroup.ConfirmedRebate : finalBookingSheetOrderProductGroup.SuggestedRebate,
                        idGeneratror.GenerateFromGuid(finalBookingSheetOrderProductGroup.GroupsId));

                    // Product filter for this group, set just below to keep only products filled
                    // on the same side as the groups.
                    FinalBookingSheetOrderProductCollectionFilterBuilder finalBookingSheetOrderProductCollectionFilterBuilder1 =
                        new FinalBookingSheetOrderProductCollectionFilterBuilder();

                    // Confirmed or Suggested is chosen by the same flag, so groups and their
                    // products are filtered on one and the same side.
                    if (confirmededSuggested)
                        finalBookingSheetOrderProductCollectionFilterBuilder1.
                            FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Confirmed);
                    else
                        finalBookingSheetOrderProductCollectionFilterBuilder1.
                            FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Suggested);

                    // This filtered load decides which products the loop below prints for the
                    // group.
                    finalBookingSheetOrderProductGroup.FinalConfirmedSuggestedBookingSheetOrderProducts.LoadItems(finalBookingSheetOrderProductCollectionFilterBuilder1);

                    // Each product returned by the filtered load becomes one product row; no
                    // delivery dates are written in this variant.
                    foreach (FinalConfirmedSuggestedBookingSheetOrderProduct finalBookingSheetOrderProduct in finalBookingSheetOrderProductGroup.FinalConfirmedSuggestedBookingSheetOrderProducts)
                    {
                        // Product row: suggested and confirmed figures both go into their own
                        // columns, while quantity and discount follow the flag. PaidDate and
                        // UnitName are read from the loaded product, so this is one of the two
                        // variants where the payment date column can be filled.
                        InsertBookingSheetOrderRow(
                            finalConfirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value,
                            finalBookingSheetOrderProductGroup.ProductGroupInternalId,
                            finalBookingSheetOrderProduct.SuggestedQty,
                            finalBookingSheetOrderProduct.ConfirmedQty,
                            confirmededSuggested ? finalBookingSheetOrderProduct.ConfirmedQty : finalBookingSheetOrderProduct.SuggestedQty,
                            finalBookingSheetOrderProduct.SuggestedRebate,
                            finalBookingSheetOrderProduct.ConfirmedRebate,
                            finalBookingSheetOrderProduct.PaidDate,
                            finalBookingSheetOrderProduct.UnitName,
                            confirmededSuggested ? finalBookingSheetOrderProduct.ConfirmedRebate : finalBookingSheetOrderProduct.SuggestedRebate,
                            finalBookingSheetOrderProduct);
                    }
                }

                // Ends the lambda after the last product row of the last group.
                return;
            });
        }

        /// <summary>
        /// Saves the printing of <paramref name="finalSuggestedBookingSheetOrder" /> regards to the <paramref name="activity" />.
        /// </summary>
        /// <param name="finalSuggestedBookingSheetOrder">
        /// The <see cref="FinalSuggestedBookingSheetOrder" /> object which containes informations about <see cref="FinalSuggestedBookingSheetOrder" />.
        /// </param>
        /// <param name="activity">
        /// The <see cref="CustomerActivity" /> object in which context the print move.
        /// </param>
        internal void Save(FinalSuggestedBookingSheetOrder finalSuggestedBookingSheetOrder, CustomerActivity activity)
        {
            // Same clear-then-write pattern inside one transaction lambda; this variant never
            // generates a new id.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // The order must already have an internal id; a null one makes .Value throw here,
                // before anything has been deleted.
                int bookingSheetOrderInternalId = finalSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value;
                // Empties all four printing tables so only this order remains to print.
                DeleteBookingSheetOrder();

                // An order-level ConfirmedRebate means the suggested order has been confirmed. The
                // flag chooses the header user and which quantities and discounts the group and
                // product rows carry.
                bool confirmedSuggested = finalSuggestedBookingSheetOrder.ConfirmedRebate != null;

                // Header: when confirmed, the user is FinalizedBy, falling back to activity.User;
                // otherwise it is SuggestedBy. The datetime is always SuggestedDate and the status
                // always Suggested, whichever way the flag points. Both order values are written
                // into the two total columns.
                SaveHeader(
                    finalSuggestedBookingSheetOrder.BookingSheetInternalId,
                    bookingSheetOrderInternalId,
                    finalSuggestedBookingSheetOrder.BookingSheetPONumber,
                    finalSuggestedBookingSheetOrder,
                    finalSuggestedBookingSheetOrder.Codelist1Value,
                    finalSuggestedBookingSheetOrder.Codelist2Value,
                    finalSuggestedBookingSheetOrder.Codelist3Value,
                    finalSuggestedBookingSheetOrder.Codelist4Value,
                    finalSuggestedBookingSheetOrder.Codelist5Value,
                    finalSuggestedBookingSheetOrder.Codelist6Value,
                    finalSuggestedBookingSheetOrder.TextField,
                    finalSuggestedBookingSheetOrder.IntegerField,
                    finalSuggestedBookingSheetOrder.DecimalField,
                    finalSuggestedBookingSheetOrder.TextField2,
                    finalSuggestedBookingSheetOrder.IntegerField2,
                    finalSuggestedBookingSheetOrder.DecimalField2,
                    confirmedSuggested ? (finalSuggestedBookingSheetOrder.FinalizedBy ?? activity.User) : finalSuggestedBookingSheetOrder.SuggestedBy,
                    finalSuggestedBookingSheetOrder.ContactName,
                    finalSuggestedBookingSheetOrder.ContactSignature,
                    finalSuggestedBookingSheetOrder.SuggestedDate,
                    BookingSheetOrderStatus.Suggested,
                    finalSuggestedBookingSheetOrder.Note,
                    finalSuggestedBookingSheetOrder.SuggestedValue,
                    finalSuggestedBookingSheetOrder.ConfirmedValue);

                // Loads the product groups only when they are not already in memory.
                if (!finalSuggestedBookingSheetOrder.ProductGroups.IsLoaded)
                    finalSuggestedBookingSheetOrder.ProductGroups.LoadItems();

                // One generator for every group of this print, producing the joined group id from
                // each GroupsId.
                var idGeneratror = new BookingSheetGroupsIdGenerator();

                // Walks only FilledProductGroups; each produces a group row and then its product
                // rows.
                foreach (var bookingSheetProductGroup in finalSuggestedBookingSheetOrder.ProductGroups.FilledProductGroups)
                {
                    // The group's confirmed-suggested product list is loaded on demand before its
                    // products are iterated.
                    if (!bookingSheetProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                        bookingSheetProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems();

                    // Group row: SumConfirmedQty and ConfirmedRebate when the flag is set,
                    // SumSuggestedQty and SuggestedRebate otherwise. Example: flag set,
                    // SumSuggestedQty 20 and SumConfirmedQty 18 print a quantity of 18.
                    InsertBookingSheetOrderRow(
                        bookingSheetOrderInternalId,
                        bookingSheetProductGroup,
                        confirmedSuggested ? bookingSheetProductGroup.SumConfirmedQty : bookingSheetProductGroup.SumSuggestedQty,
                        confirmedSuggested ? bookingSheetProductGroup.ConfirmedRebate : bookingSheetProductGroup.SuggestedRebate,
                        idGeneratror.GenerateFromGuid(bookingSheetProductGroup.GroupsId));

                    // Every filled product of the group becomes one product row; delivery dates
                    // are not written here.
                    foreach (var bookingSheetOrderItem in bookingSheetProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts)
                    {
                        // Suggested and confirmed figures are kept in their own columns, while
                        // quantity and discount follow the flag. The payment date is null, and
                        // Unit.Name requires each product to have a Unit.
                        InsertBookingSheetOrderRow(
                            bookingSheetOrderInternalId,
                            bookingSheetProductGroup.ProductGroupInternalId,
                            bookingSheetOrderItem.SuggestedQty,
                            bookingSheetOrderItem.ConfirmedQty,
                            confirmedSuggested ? bookingSheetOrderItem.ConfirmedQty : bookingSheetOrderItem.SuggestedQty,
                            bookingSheetOrderItem.SuggestedRebate,
                            bookingSheetOrderItem.ConfirmedRebate,
                            null,
                            bookingSheetOrderItem.Unit.Name,
                            confirmedSuggested ? bookingSheetOrderItem.ConfirmedRebate : bookingSheetOrderItem.SuggestedRebate,
                            bookingSheetOrderItem);
                    }
                }

                // Ends the lambda once every group and product row is written.
                return;
            });
        }

        /// <summary>
        /// Saves the printing of <paramref name="confirmedSuggestedBookingSheetOrder" /> regards to the <paramref name="activity" />.
        /// </summary>
        /// <param name="confirmedSuggestedBookingSheetOrder">
        /// The <see cref="ConfirmedSuggestedBookingSheetOrder" /> object which containes informations about <see cref="ConfirmedSuggestedBookingSheetOrder" />.
        /// </param>
        /// <param name="activity">
        /// The <see cref="CustomerActivity" /> object in which context the print move.
        /// </param>
        internal void Save(ConfirmedSuggestedBookingSheetOrder confirmedSuggestedBookingSheetOrder, CustomerActivity activity)
        {
            // Same clear-then-write pattern inside one transaction lambda; the order's existing
            // internal id is required.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Header id of every row in this print; .Value throws when the order has no
                // internal id, before any delete runs.
                int bookingSheetOrderInternalId = confirmedSuggestedBookingSheetOrder.BookingSheetOrderInternalId.Value;
                // Empties all four printing tables before the header is written.
                DeleteBookingSheetOrder();

                // Header: the status is always Final, the datetime is FinalizedDate, and the user
                // is FinalizedBy, whose UserInternalId SaveHeader reads, so FinalizedBy must be
                // set for the header insert to be built.
                SaveHeader(
                confirmedSuggestedBookingSheetOrder.BookingSheetInternalId,
                bookingSheetOrderInternalId,
                confirmedSuggestedBookingSheetOrder.BookingSheetPONumber,
                confirmedSuggestedBookingSheetOrder,
                confirmedSuggestedBookingSheetOrder.Codelist1Value,
                confirmedSuggestedBookingSheetOrder.Codelist2Value,
                confirmedSuggestedBookingSheetOrder.Codelist3Value,
                confirmedSuggestedBookingSheetOrder.Codelist4Value,
                confirmedSuggestedBookingSheetOrder.Codelist5Value,
                confirmedSuggestedBookingSheetOrder.Codelist6Value,
                confirmedSuggestedBookingSheetOrder.TextField,
                confirmedSuggestedBookingSheetOrder.IntegerField,
                confirmedSuggestedBookingSheetOrder.DecimalField,
                confirmedSuggestedBookingSheetOrder.TextField2,
                confirmedSuggestedBookingSheetOrder.IntegerField2,
                confirmedSuggestedBookingSheetOrder.DecimalField2,
                confirmedSuggestedBookingSheetOrder.FinalizedBy,
                confirmedSuggestedBookingSheetOrder.ContactName,
                confirmedSuggestedBookingSheetOrder.ContactSignature,
                confirmedSuggestedBookingSheetOrder.FinalizedDate,
                BookingSheetOrderStatus.Final,
                confirmedSuggestedBookingSheetOrder.Note,
                confirmedSuggestedBookingSheetOrder.SuggestedValue,
                confirmedSuggestedBookingSheetOrder.ConfirmedValue);

                // Loads the product groups only when they are not in memory yet.
                if (!confirmedSuggestedBookingSheetOrder.ProductGroups.IsLoaded)
                    confirmedSuggestedBookingSheetOrder.ProductGroups.LoadItems();

                // One generator for every group of this print, turning each GroupsId into the
                // joined group id.
                var idGeneratror = new BookingSheetGroupsIdGenerator();

                // Walks only FilledProductGroups, each giving a group row and then its product
                // rows.
                foreach (var bookingSheetProductGroup in confirmedSuggestedBookingSheetOrder.ProductGroups.FilledProductGroups)
                {
                    // The group's confirmed-suggested products are loaded on demand before they
                    // are iterated.
                    if (!bookingSheetProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                        bookingSheetProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems();

                    // Group row always carries the confirmed figures, SumConfirmedQty and
                    // ConfirmedRebate; this variant does not switch sides.
                    InsertBookingSheetOrderRow(
                        bookingSheetOrderInternalId,
                        bookingSheetProductGroup,
                        bookingSheetProductGroup.SumConfirmedQty,
                        bookingSheetProductGroup.ConfirmedRebate,
                        idGeneratror.GenerateFromGuid(bookingSheetProductGroup.GroupsId));

                    // Each filled product of the group becomes one product row; no delivery dates
                    // are written in this variant.
                    foreach (var bookingSheetOrderItem in bookingSheetProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts)
                    {
                        // Quantity and discount always take the confirmed values, while
                        // SuggestedQty and SuggestedRebate are still kept in their own columns.
                        // The payment date is null, and Unit.Name requires a Unit on every
                        // product.
                        InsertBookingSheetOrderRow(
                            bookingSheetOrderInternalId,
                            bookingSheetProductGroup.ProductGroupInternalId,
                            bookingSheetOrderItem.SuggestedQty,
                            bookingSheetOrderItem.ConfirmedQty,
                            bookingSheetOrderItem.ConfirmedQty,
                            bookingSheetOrderItem.SuggestedRebate,
                            bookingSheetOrderItem.ConfirmedRebate,
                            null,
                            bookingSheetOrderItem.Unit.Name,
                            bookingSheetOrderItem.ConfirmedRebate,
                            bookingSheetOrderItem);
                    }
                }

                // Ends the lambda after the last product row.
                return;
            });
        }

        /// <summary>
        /// Saves the printing of <paramref name="finalOfficialBookingSheetOrder" />.
        /// </summary>
        /// <param name="finalOfficialBookingSheetOrder">
        /// The <see cref="FinalOfficialBookingSheetOrder" /> object which containes informations about <see cref="FinalOfficialBookingSheetOrder" />.
        /// </param>
        internal void Save(FinalOfficialBookingSheetOrder finalOfficialBookingSheetOrder)
        {
            // Official counterpart of the final confirmed-suggested save: the header is copied
            // from the stored row, and delivery dates are printed as well. The order's stored
            // internal id is required throughout.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Clears all four printing tables so the copied header and the rows below land in
                // empty tables.
                DeleteBookingSheetOrder();
                // Header copied from BookingSheetOrderHeader by the SaveFinalHeader overload for
                // official orders, which binds the same parameters as the other overload.
                SaveFinalHeader(finalOfficialBookingSheetOrder);

                // Group collection for this order, filled below through LoadItems with an explicit
                // filter.
                var finalOfficialBookingSheetOrderProductGroupCollection = new FinalOfficialBookingSheetOrderProductGroupCollection(finalOfficialBookingSheetOrder);

                // Filter builder for the groups; its filter decides which groups are loaded.
                var finalBookingSheetOrderProductGroupCollectionFilterBuilder = new FinalBookingSheetOrderProductGroupCollectionFilterBuilder();
                // This path has no flag: groups are always restricted to those filled on the
                // Confirmed side.
                finalBookingSheetOrderProductGroupCollectionFilterBuilder.
                    FilterFilledBookingSheetProductGroupsOnly(FilteredBookingSheetOrderProductsOnly.Confirmed);

                // Loads the filtered groups; the foreach below walks exactly what this call
                // returns.
                finalOfficialBookingSheetOrderProductGroupCollection.LoadItems(finalBookingSheetOrderProductGroupCollectionFilterBuilder);

                // One generator for every group of this print, turning each GroupsId into the
                // group row's joined group id.
                var idGeneratror = new BookingSheetGroupsIdGenerator();

                // Every loaded group yields one group row, then the rows of its confirmed products
                // and their delivery dates.
                foreach (FinalOfficialBookingSheetOrderProductGroup finalBookingSheetOrderProductGroup in finalOfficialBookingSheetOrderProductGroupCollection)
                {
                    finalBookingSheetOrderProductGroup.FinalOfficialBookingSheetOrderProducts.LoadItems();

                    // Group row with the confirmed figures, SumConfirmedQty and ConfirmedRebate,
                    // keyed by the order's stored internal id.
                    InsertBookingSheetOrderRow(
                        finalOfficialBookingSheetOrder.BookingSheetOrderInternalId.Value,
                        finalBookingSheetOrderProductGroup,
                        finalBookingSheetOrderProductGroup.SumConfirmedQty,
                        finalBookingSheetOrderProductGroup.ConfirmedRebate,
                        idGeneratror.GenerateFromGuid(finalBookingSheetOrderProductGroup.GroupsId));

                    // Product filter for this group, restricted just below to products filled on
                    // the Confirmed side.
                    FinalBookingSheetOrderProductCollectionFilterBuilder finalBookingSheetOrderProductCollectionFilterBuilder1 =
                        new FinalBookingSheetOrderProductCollectionFilterBuilder();
                    // Confirmed is the only side used for products here, matching the group
                    // filter.
                    finalBookingSheetOrderProductCollectionFilterBuilder1.
                        FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Confirmed);
                    // This filtered load decides which products the loop below prints for the
                    // group.
                    finalBookingSheetOrderProductGroup.FinalOfficialBookingSheetOrderProducts.LoadItems(finalBookingSheetOrderProductCollectionFilterBuilder1);

                    // Each loaded confirmed product gets one product row, followed by its delivery
                    // date rows.
                    foreach (FinalOfficialBookingSheetOrderProduct finalBookingSheetOrderProduct in finalBookingSheetOrderProductGroup.FinalOfficialBookingSheetOrderProducts)
                    {
                        // Product row: suggested quantity and suggested discount are null, final
                        // quantity and quantity both take ConfirmedQty, final discount and
                        // discount both take ConfirmedRebate, and PaidDate and UnitName come from
                        // the loaded product.
                        InsertBookingSheetOrderRow(
                            finalOfficialBookingSheetOrder.BookingSheetOrderInternalId.Value,
                            finalBookingSheetOrderProductGroup.ProductGroupInternalId,
                            null,
                            finalBookingSheetOrderProduct.ConfirmedQty,
                            finalBookingSheetOrderProduct.ConfirmedQty,
                            null,
                            finalBookingSheetOrderProduct.ConfirmedRebate,
                            finalBookingSheetOrderProduct.PaidDate,
                            finalBookingSheetOrderProduct.UnitName,
                            finalBookingSheetOrderProduct.ConfirmedRebate,
                            finalBookingSheetOrderProduct);

                        // Same product under a second name, used for reading its delivery dates.
                        FinalOfficialBookingSheetOrderProduct bookingSheetOrderItem = finalBookingSheetOrderProduct;

                        // Delivery dates are loaded on demand for this product, after its product
                        // row has been written.
                        if (!bookingSheetOrderItem.DeliveryDates.IsLoaded)
                            bookingSheetOrderItem.DeliveryDates.LoadItems();

                        // Every loaded delivery date that has a Date becomes a row keyed by
                        // FinalDeliveryDateInternalId. Unlike the official save, there is no
                        // Filled filter, and the Quantity is passed on without a default.
                        foreach (FinalBookingSheetDeliveryDate date in bookingSheetOrderItem.DeliveryDates)
                            if (date.Date != null)
                                InsertBookingSheetOrderRowDelDate(
                                    finalOfficialBookingSheetOrder.BookingSheetOrderInternalId.Value,
                                    finalBookingSheetOrderProductGroup.ProductGroupInternalId,
                                    date.FinalDeliveryDateInternalId, 
                                    finalBookingSheetOrderProduct, 
                                    date.Date.Value,
                                    date.Quantity);
                    }
                }

                // Ends the lambda after the last delivery date row of the last group.
                return;
            });
        }

        /// <summary>
        /// Gets BookingSheetOrderInternalId regards to the <paramref name="user"/>.
        /// </summary>
        /// <param name="user">
        /// The <see cref="User"/> object.
        /// </param>
        /// <returns>
        /// The new generated BookingSheetOrderInternalId value.
        /// </returns>
        private int GetBookingSheetOrderInternalId(User user)
        {
            // Builds an id generator for the user's Device. Only the official and suggested saves
            // call this, and only when the order has no internal id yet.
            var idGenerator = new DatabaseIdGenerator(user.Device);
            // Returns the next id for the BookingSheetOrder table. Here it only serves as the
            // header id of the printing rows.
            return idGenerator.GetNextTabId(DatabaseTable.BookingSheetOrder);
        }

        /// <summary>
        /// Deletes all data from the booking sheet order printing tables.
        /// </summary>
        private void DeleteBookingSheetOrder()
        {
            // Each delete has no where clause, so it empties its whole table; the header table is
            // cleared first, then groups, products and delivery dates.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingBookingSheetOrderHeaderViewStatement, false);
            // Group rows of any earlier print are removed, whichever order they belonged to.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingBookingSheetGroupsViewStatement, false);
            // Product rows of any earlier print are removed.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingBookingSheetProductsViewStatement, false);
            // After this last delete all four tables are empty, which every Save relies on before
            // inserting the new header.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingBookingSheetProductDeliveryDatesViewStatement, false);
        }

        /// <summary>
        /// Saves the booking sheet order header.
        /// </summary>
        private void SaveHeader(
            int bookingSheetInternalId,
            int bookingSheetOrderInternalId,
            string bookingSheetOrderHeaderPONumber,
            BookingSheetOrder bookingSheetOrder,
            CodelistItem codelistItem1,
            CodelistItem codelistItem2,
            CodelistItem codelistItem3,
            CodelistItem codelistItem4,
            CodelistItem codelistItem5,
            CodelistItem codelistItem6,
            string tReserved,
            int? lReserved,
            decimal? nReserved,
            string tReserved2,
            int? lReserved2,
            decimal? nReserved2,
            User user,
            string contactName,
            byte[] contactSignature,
            DateTime? datetime,
            BookingSheetOrderStatus? status,
            string note,
            decimal? suggestedTotal,
            decimal? finalTotal)
        {
            // Converts the status enum into the string stored in the status column. A null status
            // skips the converter and writes a null status.
            var bookingSheetOrderStatusToDbValueConverter = new BookingSheetOrderStatusToDbValueConverter();

            // The insert selects from BookingSheet where BS_ID equals the definition id, so a
            // header row is written only if that definition row exists; otherwise zero rows are
            // inserted. Definition name, type, the six definition codelists and reserved fields
            // come from that row; the order's six codelist values come in as parameters, each
            // stored as its display value and an id of list id, underscore, item id, e.g. list 3
            // and item 15 give "3_15", with both null when unselected.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingBookingSheetOrderHeaderViewStatement, true,
                                                            new DbIntParameter("bsId", bookingSheetInternalId),
                                                            new DbIntParameter("bsOrderHeaderId", bookingSheetOrderInternalId),
                                                            new DbStringParameter("bsOrderHeaderPONumber", bookingSheetOrderHeaderPONumber, true),
                                                            new DbIntParameter("bsDefinitionId", bookingSheetOrder.BookingSheetDefinition.BookingSheetDefinitionInternalId),
                                                            new DbStringParameter("bsOrderHeaderReservedText", tReserved, true),
                                                            new DbIntParameter("bsOrderHeaderReservedNumber", lReserved),
                                                            new DbDecimalParameter("bsOrderHeaderReservedDecimal", nReserved),
                                                            new DbStringParameter("bsOrderHeaderReservedText2", tReserved2, true),
                                                            new DbIntParameter("bsOrderHeaderReservedNumber2", lReserved2),
                                                            new DbDecimalParameter("bsOrderHeaderReservedDecimal2", nReserved2),
                                                            new DbIntParameter("bsCodelist1", (int)CodelistItemId.BookingSheetOrderCodelist1),
                                                            new DbIntParameter("bsCodelist2", (int)CodelistItemId.BookingSheetOrderCodelist2),
                                                            new DbIntParameter("bsCodelist3", (int)CodelistItemId.BookingSheetOrderCodelist3),
                                                            new DbIntParameter("bsCodelist4", (int)CodelistItemId.BookingSheetOrderCodelist4),
                                                            new DbIntParameter("bsCodelist5", (int)CodelistItemId.BookingSheetOrderCodelist5),
                                                            new DbIntParameter("bsCodelist6", (int)CodelistItemId.BookingSheetOrderCodelist6),
                                                            new DbStringParameter("bsOrderStatus", status.HasValue ? bookingSheetOrderStatusToDbValueConverter.Convert(status.Value) : null, true),
                                                            new DbDateTimeParameter("bsDatetime", datetime),
                                                            new DbIntParameter("customerId", bookingSheetOrder.Customer.CustomerInternalId),
                                                            new DbIntParameter("userId", user.UserInternalId),
                                                            new DbStringParameter("customerContactName", contactName, true),
                                                            new DbBlobParamter("customerContactSignature", contactSignature, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist1", codelistItem1 != null ? codelistItem1.Value : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist1Id", codelistItem1 != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist1, codelistItem1.CodelistItemInternalId) : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist2", codelistItem2 != null ? codelistItem2.Value : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist2Id", codelistItem2 != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist2, codelistItem2.CodelistItemInternalId) : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist3", codelistItem3 != null ? codelistItem3.Value : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist3Id", codelistItem3 != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist3, codelistItem3.CodelistItemInternalId) : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist4", codelistItem4 != null ? codelistItem4.Value : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist4Id", codelistItem4 != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist4, codelistItem4.CodelistItemInternalId) : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist5", codelistItem5 != null ? codelistItem5.Value : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist5Id", codelistItem5 != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist5, codelistItem5.CodelistItemInternalId) : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist6", codelistItem6 != null ? codelistItem6.Value : null, true),
                                                            new DbStringParameter("bsOrderHeaderCodelist6Id", codelistItem6 != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist6, codelistItem6.CodelistItemInternalId) : null, true),
                                                            new DbStringParameter("bsOrderHeaderNote", note, true),
                                                            new DbDecimalParameter("bsOrderHeaderSuggestedTotal", suggestedTotal),
                                                            new DbDecimalParameter("bsOrderHeaderFinalTotal", finalTotal));
        }

        /// <summary>
        /// Saves the booking sheet order header.
        /// </summary>
        private void SaveFinalHeader(FinalConfirmedSuggestedBookingSheetOrder finalBookingSheetOrder)
        {
            // Suggested and Cancelled are converted here because the SQL compares the stored
            // BSOH_Status against these two strings to pick the datetime and user columns.
            var bookingSheetOrderStatusToDbValueConverter = new BookingSheetOrderStatusToDbValueConverter();

            // Only the header id and list ids are bound. The row is copied from
            // BookingSheetOrderHeader, inner-joined to its BookingSheet by BS_ID, so nothing is
            // written if either row is missing. The stored status picks datetime and user:
            // Suggested gives DateSuggested and SuggestedBy, Cancelled gives DateCancelled and
            // CancelledBy, and any other status gives DateConfirmed and ConfirmedBy. Codelist ids
            // are built in SQL in the same list_item shape, each part cast to varchar(5).
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingFinalBookingSheetOrderHeaderViewStatement, true,
                                                            new DbIntParameter("bsOrderHeaderId", finalBookingSheetOrder.BookingSheetOrderInternalId.Value),
                                                            new DbIntParameter("bsCodelist1", (int)CodelistItemId.BookingSheetOrderCodelist1),
                                                            new DbIntParameter("bsCodelist2", (int)CodelistItemId.BookingSheetOrderCodelist2),
                                                            new DbIntParameter("bsCodelist3", (int)CodelistItemId.BookingSheetOrderCodelist3),
                                                            new DbIntParameter("bsCodelist4", (int)CodelistItemId.BookingSheetOrderCodelist4),
                                                            new DbIntParameter("bsCodelist5", (int)CodelistItemId.BookingSheetOrderCodelist5),
                                                            new DbIntParameter("bsCodelist6", (int)CodelistItemId.BookingSheetOrderCodelist6),
                                                            new DbStringParameter("bsStatusSuggested", bookingSheetOrderStatusToDbValueConverter.Convert(BookingSheetOrderStatus.Suggested), true),
                                                            new DbStringParameter("bsStatusCancelled", bookingSheetOrderStatusToDbValueConverter.Convert(BookingSheetOrderStatus.Cancelled), true));
        }

        /// <summary>
        /// Saves the booking sheet order header.
        /// </summary>
        private void SaveFinalHeader(FinalOfficialBookingSheetOrder finalOfficialBookingSheetOrder)
        {
            // Same conversion as the other overload; the two overloads differ only in the order
            // type they accept.
            var bookingSheetOrderStatusToDbValueConverter = new BookingSheetOrderStatusToDbValueConverter();

            // Binds exactly the parameters of the other overload, so any change to the final
            // header statement's parameters has to be made in both.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingFinalBookingSheetOrderHeaderViewStatement, true,
                                                            new DbIntParameter("bsOrderHeaderId", finalOfficialBookingSheetOrder.BookingSheetOrderInternalId.Value),
                                                            new DbIntParameter("bsCodelist1", (int)CodelistItemId.BookingSheetOrderCodelist1),
                                                            new DbIntParameter("bsCodelist2", (int)CodelistItemId.BookingSheetOrderCodelist2),
                                                            new DbIntParameter("bsCodelist3", (int)CodelistItemId.BookingSheetOrderCodelist3),
                                                            new DbIntParameter("bsCodelist4", (int)CodelistItemId.BookingSheetOrderCodelist4),
                                                            new DbIntParameter("bsCodelist5", (int)CodelistItemId.BookingSheetOrderCodelist5),
                                                            new DbIntParameter("bsCodelist6", (int)CodelistItemId.BookingSheetOrderCodelist6),
                                                            new DbStringParameter("bsStatusSuggested", bookingSheetOrderStatusToDbValueConverter.Convert(BookingSheetOrderStatus.Suggested), true),
                                                            new DbStringParameter("bsStatusCancelled", bookingSheetOrderStatusToDbValueConverter.Convert(BookingSheetOrderStatus.Cancelled), true));
        }

        /// <summary>
        /// Inserts the all data into printingbookingsheetorderrow table.
        /// </summary>
        private void InsertBookingSheetOrderRow(
            int bookingSheetOrderInternalId,
            BookingSheetProductGroup bookingSheetProductGroup,
            decimal? quantity,
            decimal? discountValue,
            string joinedGroupId)
        {

            // Each of the group's six codelist values is read once into a local, because each is
            // used twice below: once for the display value and once for the internal id.
            var bookingSheetProductGroupCodelist1Item = bookingSheetProductGroup.Codelist1Value;
            var bookingSheetProductGroupCodelist2Item = bookingSheetProductGroup.Codelist2Value;
            var bookingSheetProductGroupCodelist3Item = bookingSheetProductGroup.Codelist3Value;
            var bookingSheetProductGroupCodelist4Item = bookingSheetProductGroup.Codelist4Value;
            var bookingSheetProductGroupCodelist5Item = bookingSheetProductGroup.Codelist5Value;
            var bookingSheetProductGroupCodelist6Item = bookingSheetProductGroup.Codelist6Value;

            // Writes one group row. Quantity, discount and joined group id come from the caller,
            // who picks suggested or confirmed figures; unit, codelists and reserved fields come
            // from the group itself. A null codelist value leaves both of its columns null, and a
            // set one gives the list_item id, e.g. list 2 and item 8 give "2_8".
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingBookingSheetGroupsViewStatement, true,
                                                             new DbIntParameter("headerId", bookingSheetOrderInternalId),
                                                             new DbIntParameter("productGroupId", bookingSheetProductGroup.ProductGroupInternalId),
                                                             new DbStringParameter("joinedGroupId", joinedGroupId, true),
                                                             new DbStringParameter("unit", bookingSheetProductGroup.Unit, true),
                                                             new DbDecimalParameter("quantity", quantity),
                                                             new DbDecimalParameter("discountValue", discountValue),
                                                             new DbStringParameter("bsProductGroupCodelist1",
                                                             bookingSheetProductGroupCodelist1Item != null ? bookingSheetProductGroupCodelist1Item.Value : null, true),
                                                             new DbStringParameter("bsProductGroupCodelist1Id",
                                                             bookingSheetProductGroupCodelist1Item != null ? string.Format("{0}_{1}",
                                                             (int)CodelistItemId.BookingSheetOrderCodelist1, bookingSheetProductGroupCodelist1Item.CodelistItemInternalId) :
                                                             null, true),
                                                             new DbStringParameter("bsProductGroupCodelist2",
                                                             bookingSheetProductGroupCodelist2Item != null ? bookingSheetProductGroupCodelist2Item.Value : null, true),
                                                             new DbStringParameter("bsProductGroupCodelist2Id",
                                                             bookingSheetProductGroupCodelist2Item != null ? string.Format("{0}_{1}",
                                                             (int)CodelistItemId.BookingSheetOrderCodelist2, bookingSheetProductGroupCodelist2Item.CodelistItemInternalId) :
                                                             null, true),
                                                             new DbStringParameter("bsProductGroupCodelist3",
                                                             bookingSheetProductGroupCodelist3Item != null ? bookingSheetProductGroupCodelist3Item.Value : null, true),
                                                             new DbStringParameter("bsProductGroupCodelist3Id",
                                                             bookingSheetProductGroupCodelist3Item != null ? string.Format("{0}_{1}",
                                                             (int)CodelistItemId.BookingSheetOrderCodelist3, bookingSheetProductGroupCodelist3Item.CodelistItemInternalId) :
                                                             null, true),
                                                             new DbStringParameter("bsProductGroupCodelist4",
                                                             bookingSheetProductGroupCodelist4Item != null ? bookingSheetProductGroupCodelist4Item.Value : null, true),
                                                             new DbStringParameter("bsProductGroupCodelist4Id",
                                                             bookingSheetProductGroupCodelist4Item != null ? string.Format("{0}_{1}",
                                                             (int)CodelistItemId.BookingSheetOrderCodelist4, bookingSheetProductGroupCodelist4Item.CodelistItemInternalId) :
                                                             null, true),
                                                             new DbStringParameter("bsProductGroupCodelist5",
                                                             bookingSheetProductGroupCodelist5Item != null ? bookingSheetProductGroupCodelist5Item.Value : null, true),
                                                             new DbStringParameter("bsProductGroupCodelist5Id",
                                                             bookingSheetProductGroupCodelist5Item != null ? string.Format("{0}_{1}",
                                                             (int)CodelistItemId.BookingSheetOrderCodelist5, bookingSheetProductGroupCodelist5Item.CodelistItemInternalId) :
                                                             null, true),
                                                             new DbStringParameter("bsProductGroupCodelist6",
                                                             bookingSheetProductGroupCodelist6Item != null ? bookingSheetProductGroupCodelist6Item.Value : null, true),
                                                             new DbStringParameter("bsProductGroupCodelist6Id",
                                                             bookingSheetProductGroupCodelist6Item != null ? string.Format("{0}_{1}",
                                                             (int)CodelistItemId.BookingSheetOrderCodelist6, bookingSheetProductGroupCodelist6Item.CodelistItemInternalId) :
                                                             null, true),
                                                             new DbStringParameter("bsProductGroupReservedText", bookingSheetProductGroup.TextField, true),
                                                             new DbIntParameter("bsProductGroupReservedNumber", bookingSheetProductGroup.IntegerField),
                                                             new DbDecimalParameter("bsProductGroupReservedDecimal", bookingSheetProductGroup.DecimalField),
                                                             new DbStringParameter("bsProductGroupReservedText2", bookingSheetProductGroup.TextField2, true),
                                                             new DbIntParameter("bsProductGroupReservedNumber2", bookingSheetProductGroup.IntegerField2),
                                                             new DbDecimalParameter("bsProductGroupReservedDecimal2", bookingSheetProductGroup.DecimalField2));
        }

        /// <summary>
        /// Inserts the all data into printingbookingsheetorderrow table.
        /// </summary>
        private void InsertBookingSheetOrderRow(
            int bookingSheetOrderInternalId,
            int productGroupInternalId,
            decimal? suggestedQty,
            decimal? finalQty,
            decimal? quantity,
            decimal? suggestedDiscountValue,
            decimal? finalDiscountValue,
            DateTime? dateOfPayment,
            string packagingUnit,
            decimal? discountValue,
            BookingSheetOrderProduct bookingSheetOrderItem)
        {
            // Each InternalCodelistN wrapper may be null; only when present is its Value taken as
            // the codelist item. A missing wrapper and a wrapper without an item therefore both
            // end as a null item and null columns.
            var bookingSheetOrderItemCodelist1Item = bookingSheetOrderItem.InternalCodelist1Value == null ? null : bookingSheetOrderItem.InternalCodelist1Value.Value;
            var bookingSheetOrderItemCodelist2Item = bookingSheetOrderItem.InternalCodelist2Value == null ? null : bookingSheetOrderItem.InternalCodelist2Value.Value;
            var bookingSheetOrderItemCodelist3Item = bookingSheetOrderItem.InternalCodelist3Value == null ? null : bookingSheetOrderItem.InternalCodelist3Value.Value;
            var bookingSheetOrderItemCodelist4Item = bookingSheetOrderItem.InternalCodelist4Value == null ? null : bookingSheetOrderItem.InternalCodelist4Value.Value;
            var bookingSheetOrderItemCodelist5Item = bookingSheetOrderItem.InternalCodelist5Value == null ? null : bookingSheetOrderItem.InternalCodelist5Value.Value;
            var bookingSheetOrderItemCodelist6Item = bookingSheetOrderItem.InternalCodelist6Value == null ? null : bookingSheetOrderItem.InternalCodelist6Value.Value;
            
            // Writes one product row. The quantity, discount, payment date and unit columns come
            // from the caller. Name, long name, codelists and reserved fields come from the
            // product, BasePrice fills price per each, and SuggestedValue and ConfirmedValue fill
            // the two item values. A set codelist item yields the list_item id, e.g. list 4 and
            // item 7 give "4_7".
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingBookingSheetProductsViewStatement, true,
                                                             new DbIntParameter("headerId", bookingSheetOrderInternalId),
                                                             new DbIntParameter("productGroupId", productGroupInternalId),
                                                             new DbIntParameter("productId", bookingSheetOrderItem.ProductInternalId),
                                                             new DbStringParameter("bsProductName", bookingSheetOrderItem.ProductName, true),
                                                             new DbStringParameter("bsProductLongName", bookingSheetOrderItem.ProductLongName, true),
                                                             new DbDecimalParameter("suggestedQty", suggestedQty),
                                                             new DbDecimalParameter("finalQty", finalQty),
                                                             new DbDecimalParameter("qty", quantity),
                                                             new DbStringParameter("packagingUnit", packagingUnit, true),
                                                             new DbDecimalParameter("suggestedDiscountValue", suggestedDiscountValue),
                                                             new DbDecimalParameter("finalDiscountValue", finalDiscountValue),
                                                             new DbDecimalParameter("discountValue", discountValue),
                                                             new DbDateTimeParameter("dateOfPayment", dateOfPayment),
                                                             new DbStringParameter("bsOrderItemCodelist1", bookingSheetOrderItemCodelist1Item != null ? bookingSheetOrderItemCodelist1Item.Value : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist1Id", bookingSheetOrderItemCodelist1Item != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist1, bookingSheetOrderItemCodelist1Item.CodelistItemInternalId) : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist2", bookingSheetOrderItemCodelist2Item != null ? bookingSheetOrderItemCodelist2Item.Value : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist2Id", bookingSheetOrderItemCodelist2Item != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist2, bookingSheetOrderItemCodelist2Item.CodelistItemInternalId) : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist3", bookingSheetOrderItemCodelist3Item != null ? bookingSheetOrderItemCodelist3Item.Value : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist3Id", bookingSheetOrderItemCodelist3Item != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist3, bookingSheetOrderItemCodelist3Item.CodelistItemInternalId) : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist4", bookingSheetOrderItemCodelist4Item != null ? bookingSheetOrderItemCodelist4Item.Value : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist4Id", bookingSheetOrderItemCodelist4Item != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist4, bookingSheetOrderItemCodelist4Item.CodelistItemInternalId) : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist5", bookingSheetOrderItemCodelist5Item != null ? bookingSheetOrderItemCodelist5Item.Value : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist5Id", bookingSheetOrderItemCodelist5Item != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist5, bookingSheetOrderItemCodelist5Item.CodelistItemInternalId) : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist6", bookingSheetOrderItemCodelist6Item != null ? bookingSheetOrderItemCodelist6Item.Value : null, true),
                                                             new DbStringParameter("bsOrderItemCodelist6Id", bookingSheetOrderItemCodelist6Item != null ? string.Format("{0}_{1}", (int)CodelistItemId.BookingSheetOrderCodelist6, bookingSheetOrderItemCodelist6Item.CodelistItemInternalId) : null, true),
                                                             new DbStringParameter("bsOrderItemReservedText", bookingSheetOrderItem.InternalTextField, true),
                                                             new DbIntParameter("bsOrderItemReservedNumber", bookingSheetOrderItem.InternalIntegerField),
                                                             new DbDecimalParameter("bsOrderItemReservedDecimal", bookingSheetOrderItem.InternalDecimalField),
                                                             new DbStringParameter("bsOrderItemReservedText2", bookingSheetOrderItem.InternalTextField2, true),
                                                             new DbIntParameter("bsOrderItemReservedNumber2", bookingSheetOrderItem.InternalIntegerField2),
                                                             new DbDecimalParameter("bsOrderItemReservedDecimal2", bookingSheetOrderItem.InternalDecimalField2),
                                                             new DbDecimalParameter("bsOrderItemPricePerEach", bookingSheetOrderItem.BasePrice),
                                                             new DbDecimalParameter("bsOrderItemSuggestedValueWoVAT", bookingSheetOrderItem.SuggestedValue),
                                                             new DbDecimalParameter("bsOrderItemFinalValueWoVAT", bookingSheetOrderItem.ConfirmedValue));
        }

        /// <summary>
        /// Inserts the all data into printingbookingsheetorderrowdeldates table.
        /// </summary>
        private void InsertBookingSheetOrderRowDelDate(
            int bookingSheetOrderInternalId,
            int productGroupInternalId,
            int? bookingSheetOrderRowDeliveryDateInternalId,
            BookingSheetOrderProduct bookingSheetOrderItem,
            DateTime delDate,
            decimal value)
        {
            // Writes one delivery date row keyed by header, group and product id. The delivery
            // date id may be null, and the quantity is whatever the caller passed: the official
            // save defaults a missing quantity to 0, while the final official save passes it on
            // directly.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingBookingSheetProductDeliveryDatesViewStatement, true,
                                                             new DbIntParameter("headerId", bookingSheetOrderInternalId),
                                                             new DbIntParameter("productGroupId", productGroupInternalId),
                                                             new DbIntParameter("productId", bookingSheetOrderItem.ProductInternalId),
                                                             new DbIntParameter("orderRowDeliveryDateId", bookingSheetOrderRowDeliveryDateInternalId),
                                                             new DbDateTimeParameter("deliveryDate", delDate),
                                                             new DbDecimalParameter("qty", value));
        }

    }


}
