/*
 * Selects finished orders keyed by internal id by handing SQL fragments and named parameters to
 * the BusinessObjectCollection base. The private constructor fixes the selected key, the joined
 * source and the base filter: only rows of internal type "Order" in Created, Accepted, Delivered
 * or Shipped status, or Cancelled with ORD_STORNOID set. It also sorts by newest creation. The
 * other constructors chain to it and add default conditions for a customer, a user or a payment
 * being edited. LoadItems can swap the ordering before delegating to the base, and Load builds
 * each FinalOrder from its key.
 */
using System.Collections.Generic;
using System.IO;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class FinalOrderCollection : BusinessObjectCollection<int, FinalOrder>
    {
        internal const string DataSourceStatement =
@"
         Order_tab 
            left outer join Customer as Wholesaler 
              on Wholesaler.CUS_ID = Order_tab.DST_ID
            left outer join Codelist
              on Codelist.CL_Key = Order_tab.ORD_Type
             and Codelist.CL_ID = @clId";

        /// <summary>
        /// Correlated scalar subquery giving the latest local-time log date at which the order was
        /// logged as Created; ordering by date descending makes the first returned row the newest.
        /// Orders without such a log entry yield null.
        /// </summary>
        private const string SortedStatusCreatedStatement =
@"
         (select datetime(Order_tabLog_C.ORDL_Date,'localtime')
            from Order_tabLog as Order_tabLog_C
           where Order_tabLog_C.ORD_TID = Order_tab.ORD_TID
             and Order_tabLog_C.ORDL_Status = @ordStatusCreated
           order by Order_tabLog_C.ORDL_Date desc)";

        /// <summary>
        /// Orders with no delivery date get a far-future date, so a descending sort puts them
        /// first.
        /// </summary>
        private const string SortedByDeliveryDateStatement =
@"
         coalesce(date(Order_tab.ORD_DeliveryDate), '9999-01-01')";

        private const string OnlyOrderStatement =
@" AND
         Order_tab.ORD_IntType = @orderIntType ";

        /// <summary>
        /// Every status parameter used here is supplied by the private constructor, so all
        /// constructors can rely on this filter.
        /// </summary>
        internal const string OnlyStatusOrderWasCreatedStatement =
@"
         and (   (Order_tab.ORD_Status = @ordStatusCreated)
              or ((Order_tab.ORD_Status = @ordStatusCancelled) and (Order_tab.ORD_STORNOID is not null))
              or (Order_tab.ORD_Status = @ordStatusAccepted)
              or (Order_tab.ORD_Status = @ordStatusDelivered)
              or (Order_tab.ORD_Status = @ordStatusShipped))";

        internal const string OnlyCustomerStatement =
@"
         and Order_tab.CUS_ID = @customerId";

        private const string OnlySalesTeamStatement =
@"
         and Order_tab.ST_ID = @salesTeamId";

        private const string OnlySalesTeamsWithoutOrderBlockStatement =
@"
         and Order_tab.ST_ID in (select CustomerST.ST_ID 
                                   from CustomerST 
                                 where CustomerST.Cus_id = @customerId 
                                    and ((CustomerST.CST_FLAGS & @flagOrderBlock) = 0))";

        private const string OnlyUserStatement =
@"
         and Order_tab.USR_ID = @userId";

        /// <summary>
        /// Keeps orders marked for settlement that still have at least one row not covered by an
        /// uncancelled payment. Example: with two rows, one paid and one not, the order is kept;
        /// with both paid, it is dropped; if the payment for a row is cancelled, that row counts as
        /// unpaid again.
        /// </summary>
        private const string OnlyAvailableFinalOrdersForPaymentStatement =
@"
         and Order_tab.ORD_MarkedForSettlement = 1
         and exists (select 1
                       from OrderRow
                      where OrderRow.ORD_TID = Order_tab.ORD_TID
                        and OrderRow.ORDR_ID not in (select UnPaidOrderRow.ORDR_ID
                                                       from OrderRow as UnPaidOrderRow
                                                           join PaymentItemORD
                                                             on PaymentItemORD.ORD_TID = OrderRow.ORD_TID
                                                            and PaymentItemORD.ORDR_ID = OrderRow.ORDR_ID
                                                           join Payment
                                                             on Payment.PMT_ID = PaymentItemORD.PMT_ID                                          
                                                            and Payment.PMT_DateCancelled is null
                                                      where UnPaidOrderRow.ORD_TID = OrderRow.ORD_TID
                                                        and UnPaidOrderRow.ORDR_ID = OrderRow.ORDR_ID))";

        private const string OnlyOrdersWithoutStatusCancelledStatement =
@"
         and Order_tab.ORD_Status != @ordStatusCancelled";

        /// <summary>
        /// True only for the payment constructor; Load passes it to every FinalOrder this
        /// collection creates.
        /// </summary>
        private readonly bool _onlyOrderedItem;

        public FinalOrderCollection() : this(new OrderStatusToDbValueConverter())
        {
        }

        internal FinalOrderCollection(Customer customer) : this(new OrderStatusToDbValueConverter())
        {
            AddDefaultCondition(OnlyCustomerStatement,
                new DbIntParameter("customerId", customer.CustomerInternalId));
        }

        internal FinalOrderCollection(EditablePayment editablePayment) : this(new OrderStatusToDbValueConverter())
        {
            // For payments, each loaded order is built with the ordered-items flag set.
            _onlyOrderedItem = true;
            AddDefaultCondition(OnlyCustomerStatement,
                new DbIntParameter("customerId", editablePayment.Customer.CustomerInternalId));
            // With no sales team chosen, all of the customer's teams that are not blocked for
            // ordering are allowed.
            if (editablePayment.SalesTeam != null)
            {
                AddDefaultCondition(OnlySalesTeamStatement,
                    new DbIntParameter("salesTeamId", editablePayment.SalesTeam.SalesTeamInternalId));
            }
            else
            {
                AddDefaultCondition(OnlySalesTeamsWithoutOrderBlockStatement,
                    new DbIntParameter("flagOrderBlock",
                        CustomerSTData.FlagOrderingBlocked));
            }

            // Adds no parameters of its own; @ordStatusCancelled comes from the private
            // constructor.
            AddDefaultCondition(OnlyAvailableFinalOrdersForPaymentStatement +
                OnlyOrdersWithoutStatusCancelledStatement);
            // Replaces the creation-date ordering set by the chained constructor. Sorting is by
            // codelist parameter ascending, then by newest Created log date.
            SetItemsOrder(
                new SortingDescription("Codelist.CL_TParam", SortingDirection.Ascending),
                new SortingDescription(SortedStatusCreatedStatement, SortingDirection.Descending));
        }

        internal FinalOrderCollection(User user) : this(new OrderStatusToDbValueConverter())
        {
            AddDefaultCondition(OnlyUserStatement,
                new DbIntParameter("userId", user.UserInternalId));
        }

        /// <summary>
        /// Converts each OrderStatus into its database string once and passes it as a named
        /// parameter, so the SQL fragments compare against stored values.
        /// </summary>
        private FinalOrderCollection(OrderStatusToDbValueConverter orderStatusToDbValueConverter) :
            base(
                "Order_tab.ORD_TID as OrderInternalId",
                DataSourceStatement,
                OnlyOrderStatement +
                OnlyStatusOrderWasCreatedStatement,
                new DbStringParameter("orderIntType", "Order"),
                new DbStringParameter("ordStatusCreated",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Created)),
                new DbIntParameter("clId", (int)CodelistItemId.OrderType),
                new DbStringParameter("ordStatusCancelled",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Cancelled)),
                new DbStringParameter("ordStatusAccepted",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Accepted)),
                new DbStringParameter("ordStatusDelivered",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Delivered)),
                new DbStringParameter("ordStatusShipped",
                    orderStatusToDbValueConverter.Convert(OrderStatus.Shipped)))
        {
            // Default ordering is newest creation first, used unless a constructor or LoadItems
            // replaces it.
            SetItemsOrder(
                new SortingDescription(SortedStatusCreatedStatement, SortingDirection.Descending));
        }

        public FinalOrder GetFinalOrder(int orderInternalId)
        {
            return GetObjectByInternalId(orderInternalId);
        }

        public FinalOrder GetFinalOrderAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(FinalOrderCollectionFilterBuilder finalOrderFilter,
            FinalOrderSorting? finalOrderSorting = default(FinalOrderSorting?))
        {
            // A null sorting leaves the ordering currently set on the collection unchanged.
            if (finalOrderSorting != null)
            {
                switch (finalOrderSorting.Value)
                {
                    case FinalOrderSorting.CreationDate:
                        SetItemsOrder(new SortingDescription(SortedStatusCreatedStatement,
                            SortingDirection.Descending));
                        break;
                    case FinalOrderSorting.DeliveryDate:
                        SetItemsOrder(new SortingDescription(SortedByDeliveryDateStatement,
                            SortingDirection.Descending));
                        break;
                    default:
                        // Reached only for values outside the two handled members, for example an
                        // out-of-range cast integer.
                        throw new InvalidDataException();
                }
            }

            // The filter builder's conditions go to the base along with the default conditions
            // added by the constructors.
            return base.LoadItems(finalOrderFilter);
        }

        /// <summary>
        /// Builds the business object from the primary key alone, together with the flag chosen at
        /// construction.
        /// </summary>
        protected override FinalOrder Load(int primaryKey)
        {
            return new FinalOrder(primaryKey, _onlyOrderedItem);
        }
    }
}
