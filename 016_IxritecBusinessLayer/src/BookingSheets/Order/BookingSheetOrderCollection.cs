/*
 * Loads booking sheet order headers as a collection keyed by header id. Each constructor gives the
 * base collection a join plus SQL filter fragments and parameters, then adds conditions and a sort
 * order. When an item is requested, Load runs a status query for that header. From the sheet's
 * internal type, the order status, whether a temporary copy exists, whether any row is paid, and
 * whether only final orders may be returned, it picks one of several order subclasses. The user
 * and payment flag set at construction are passed to each order it creates.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class BookingSheetOrderCollection : BusinessObjectCollection<int, BookingSheetOrder>
    {
        /// <summary>
        /// Base FROM clause. Every filter fragment below that names BookingSheet columns depends on
        /// this join.
        /// </summary>
        private const string DataSourceStatement = @"
         BookingSheetOrderHeader
            join BookingSheet
              on BookingSheet.BS_ID = BookingSheetOrderHeader.BS_ID";
        /// <summary>
        /// Fragments start with "and" and read their values from named parameters that the
        /// constructors supply.
        /// </summary>
        private const string OnlyCustomerStatement = @"
            and BookingSheetOrderHeader.CUS_ID = @customerId";
        private const string OnlySalesTeamStatement = @"
            and BookingSheetOrderHeader.BS_ID in (select BookingSheet.BS_ID
                                                    from BookingSheet
                                                   where BookingSheet.ST_ID = @salesTeamId)";
        /// <summary>
        /// Keeps only sheets of sales teams linked to the customer in CustomerST whose flags share
        /// no bit with the order-block flag; any link with that bit set drops the sheet.
        /// </summary>
        private const string OnlySalesTeamsWithoutOrderBlockStatement = @"
            and BookingSheetOrderHeader.BS_ID in (select BookingSheet.BS_ID
                                                    from BookingSheet
                                                           join CustomerST on CustomerST.ST_ID = BookingSheet.ST_ID
                                                             and CustomerST.Cus_id = @customerId 
                                                               and ((CustomerST.CST_FLAGS & @flagOrderBlock) = 0))";
        /// <summary>
        /// Returns one row per header. The left joins keep the row even when no booking sheet
        /// matches, and the two exists subqueries turn the temporary copy and any paid row into
        /// booleans.
        /// </summary>
        private const string BookingSheetOrderStatusStatement = @"
         select BookingSheetOrderHeader.BSOH_Status as Status,
                BookingSheet.BS_IntType as InternalType,
                (exists (select 1 
                  from TemporaryBookingSheetOrders
                  where TemporaryBookingSheetOrders.TBSOH_ID = BookingSheetOrderHeader.BSOH_ID)) as ExistsTemporary,
                (exists (select 1
                           from BookingSheetOrderRow
                          where BookingSheetOrderRow.BSOH_ID = BookingSheetOrderHeader.BSOH_ID
                            and BookingSheetOrderRow.BSOR_Paid is not null)) as ExistsPaidItem
           from BookingSheetOrderHeader
             left join BookingSheet
               on BookingSheet.BS_ID = BookingSheetOrderHeader.BS_ID
             left outer join TemporaryBookingSheetOrders 
               on TemporaryBookingSheetOrders.TBSOH_ID = BookingSheetOrderHeader.BSOH_ID
          where BookingSheetOrderHeader.BSOH_ID = @bookingSheetOrderHeader";
        /// <summary>
        /// Keeps headers that have at least one row whose paid column is null, i.e. at least one
        /// unpaid item.
        /// </summary>
        private const string OnlyUnpaidBookSheetOrdersStatement = @"
            and exists (select 1
                          from BookingSheetOrderRow
                         where BookingSheetOrderRow.BSOH_ID = BookingSheetOrderHeader.BSOH_ID
                           and BookingSheetOrderRow.BSOR_Paid is null)";
        private const string OnlyFinalBookSheetOrdersStatement = @"
            and BookingSheetOrderHeader.BSOH_Status = @bookingSheetOrderStatus";
        /// <summary>
        /// Compares only the date part, so an order stays valid through its whole deadline day; a
        /// null deadline never expires.
        /// </summary>
        private const string OnlyValidBookingSheetOrderStatement = @"
         and (   (date(BookingSheet.BS_Deadline) >= date(@currentDateTimeBso))
              or 
                 (BookingSheet.BS_Deadline is NULL))";

        private readonly User _user;
        /// <summary>
        /// When true, Load returns only the Final subclasses, even if the order could otherwise be
        /// edited.
        /// </summary>
        private readonly bool _returnedOnlyFinal;
        private readonly BookingSheetOrderStatusToDbValueConverter _bookingSheetOrderStatusToDbValueConverter;
        /// <summary>
        /// Passed unchanged to every order that Load creates.
        /// </summary>
        private readonly bool _isEditablePayment;

        /// <summary>
        /// Applies no filter beyond the join and allows final orders only. Sorts newest first by
        /// suggested date, falling back to confirmed date when it is null.
        /// </summary>
        internal BookingSheetOrderCollection(User user) : base("BSOH_ID", DataSourceStatement)
        {
            _isEditablePayment = false;
            _user = user;
            _returnedOnlyFinal = true;
            _bookingSheetOrderStatusToDbValueConverter = new BookingSheetOrderStatusToDbValueConverter();
            SetItemsOrder(new SortingDescription[] { new SortingDescription("datetime(COALESCE(BookingSheetOrderHeader.BSOH_DateSuggested, BookingSheetOrderHeader.BSOH_DateConfirmed),'localtime')", SortingDirection.Descending) });
        }
        
        /// <summary>
        /// Limits to one customer's orders whose sheet deadline has not passed. The current time is
        /// captured once, at construction. This is the only constructor that leaves
        /// _returnedOnlyFinal false, so only it can yield editable orders.
        /// </summary>
        internal BookingSheetOrderCollection(Customers.Customer customer, User user)
          : base("BSOH_ID", DataSourceStatement, $"{OnlyCustomerStatement}{OnlyValidBookingSheetOrderStatement}", new DbParameter[] { new DbIntParameter("customerId", customer.CustomerInternalId), 
                                                                                                                                     new DbDateParameter("currentDateTimeBso", CurrentDateTime.Instance.Get()) })
        {
            _isEditablePayment = false;
            _user = user;
            _returnedOnlyFinal = false;
            _bookingSheetOrderStatusToDbValueConverter = new BookingSheetOrderStatusToDbValueConverter();
            SetItemsOrder(new SortingDescription[] { new SortingDescription("datetime(COALESCE(BookingSheetOrderHeader.BSOH_DateSuggested, BookingSheetOrderHeader.BSOH_DateConfirmed),'localtime')", SortingDirection.Descending) });
        }

        /// <summary>
        /// Collection of a customer's orders that a payment can cover. The sales team condition
        /// below is added on top of the customer filter.
        /// </summary>
        internal BookingSheetOrderCollection(Payments.EditablePayment editablePayment, User user)
          : base("BSOH_ID", DataSourceStatement, OnlyCustomerStatement, new DbParameter[] { new DbIntParameter("customerId", editablePayment.Customer.CustomerInternalId) })
        {
            _isEditablePayment = true;
            if (editablePayment.SalesTeam != null)
            {
                // A payment tied to a sales team sees only that team's sheets.
                AddDefaultCondition(OnlySalesTeamStatement, new DbParameter[] { new DbIntParameter("salesTeamId", editablePayment.SalesTeam.SalesTeamInternalId) }); 
            }
            else
            {
                // Without a sales team, only sheets of teams where this customer's ordering is not
                // blocked are included.
                AddDefaultCondition(OnlySalesTeamsWithoutOrderBlockStatement, new DbParameter[] { new DbIntParameter("flagOrderBlock", Customers.CustomerSTData.FlagOrderingBlocked) });
            }

            _user = user;
            _returnedOnlyFinal = true;
            _bookingSheetOrderStatusToDbValueConverter = new BookingSheetOrderStatusToDbValueConverter();
            SetItemsOrder(new SortingDescription[] { new SortingDescription("datetime(COALESCE(BookingSheetOrderHeader.BSOH_DateSuggested, BookingSheetOrderHeader.BSOH_DateConfirmed),'localtime')", SortingDirection.Descending) });
            // Runs after the date ordering above and sets its own order by sheet name, then
            // confirmation date.
            SetOnlyBookingSheetOrdersForPayment();
        }

        public BookingSheetOrder GetBookingSheetOrder(int bookingSheetOrderInternalId)
        {
            return GetObjectByInternalId(bookingSheetOrderInternalId);
        }

        public BookingSheetOrder GetBookingSheetOrderAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Hides the base method so that callers must pass this collection's filter builder type.
        /// </summary>
        public new IEnumerable<int> LoadItems(BookingSheetOrderCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// The base collection calls this to build an item on demand from its internal id.
        /// </summary>
        protected override BookingSheetOrder Load(int bookingSheetOrderInternalId)
        {
            return LoadBookingSheetOrder(bookingSheetOrderInternalId);
        }

        private void SetOnlyBookingSheetOrdersForPayment()
        {
            // Restricts to orders that have an unpaid row and Final status, with the enum
            // converted to its database string.
            AddDefaultCondition($"{OnlyUnpaidBookSheetOrdersStatement}{OnlyFinalBookSheetOrdersStatement}", new DbParameter[] { new DbStringParameter("bookingSheetOrderStatus", _bookingSheetOrderStatusToDbValueConverter.Convert(BookingSheetOrderStatus.Final), true) });
            SetItemsOrder(new SortingDescription[] { new SortingDescription("BookingSheet.BS_Name", SortingDirection.Ascending), new SortingDescription("datetime(BookingSheetOrderHeader.BSOH_DateConfirmed,'localtime')", SortingDirection.Descending) });
        }

        private BookingSheetOrder LoadBookingSheetOrder(int bookingSheetOrderInternalId)
        {
            // A null row means no header has this id, which is reported as
            // RecordNotFoundException.
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(BookingSheetOrderStatusStatement, true, new DbParameter[] { new DbIntParameter("bookingSheetOrderHeader", bookingSheetOrderInternalId) }))
            {
                if (row == null)
                {
                    throw new RecordNotFoundException();
                }

                var bookingSheetInternalType = row.GetStringValue("InternalType", true);
                var existsTemporary = (bool)(row.GetBoolValue("ExistsTemporary"));
                var existsPaidItem = (bool)(row.GetBoolValue("ExistsPaidItem"));

                // Official sheets are handled apart from all other internal types, whose subclass
                // depends on the status.
                if(bookingSheetInternalType.Equals("Official"))
                {
                    // A cancelled official order is always final and is not editable.
                    if (_bookingSheetOrderStatusToDbValueConverter.Convert(row.GetStringValue("Status", true)) == BookingSheetOrderStatus.Cancelled)
                    {
                        return new FinalOfficialBookingSheetOrder(bookingSheetOrderInternalId, _user, _isEditablePayment);
                    }
                    else if (existsTemporary && !existsPaidItem && !_returnedOnlyFinal)
                    {
                        // Editable only when a temporary copy exists, no row is paid yet, and the
                        // collection allows non-final orders. Example: a header with a temporary
                        // copy and no paid rows becomes OfficialBookingSheetOrder through the
                        // customer constructor, but FinalOfficialBookingSheetOrder through the
                        // user constructor.
                        return new OfficialBookingSheetOrder(bookingSheetOrderInternalId, _user, _isEditablePayment);
                    }
                    else
                    {
                        return new FinalOfficialBookingSheetOrder(bookingSheetOrderInternalId, _user, _isEditablePayment);
                    }
                }
                else
                {
                    // For non-official sheets the stored status string, converted to the enum,
                    // picks the family of subclass.
                    switch (_bookingSheetOrderStatusToDbValueConverter.Convert(row.GetStringValue("Status", true)))
                    {
                        case BookingSheetOrderStatus.Suggested:
                            // A suggestion stays editable under the same three conditions as an
                            // official order.
                            if (existsTemporary && !existsPaidItem && !_returnedOnlyFinal)
                            {
                                return new SuggestedBookingSheetOrder(bookingSheetOrderInternalId, _user, _isEditablePayment);
                            }
                            else
                            {
                                return new FinalSuggestedBookingSheetOrder(bookingSheetOrderInternalId, _user, _isEditablePayment);
                            }

                        // A confirmed suggestion can still be edited when the same three
                        // conditions hold.
                        case BookingSheetOrderStatus.Final:
                            if (existsTemporary && !existsPaidItem && !_returnedOnlyFinal)
                            {
                                return new ConfirmedSuggestedBookingSheetOrder(bookingSheetOrderInternalId, _user, _isEditablePayment);
                            }
                            else
                            {
                                return new FinalConfirmedSuggestedBookingSheetOrder(bookingSheetOrderInternalId, _user, _isEditablePayment);
                            }

                        // Cancelled orders and any unrecognised status both fall back to the
                        // non-editable confirmed-suggestion subclass.
                        case BookingSheetOrderStatus.Cancelled:
                            return new FinalConfirmedSuggestedBookingSheetOrder(bookingSheetOrderInternalId, _user, _isEditablePayment);

                        default:
                            return new FinalConfirmedSuggestedBookingSheetOrder(bookingSheetOrderInternalId, _user, _isEditablePayment);
                    }
                }             
            }
        }
    }
}
