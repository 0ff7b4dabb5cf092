/*
 * Pages through the IDs of earlier orders that resemble a given order draft, for showing one
 * product's order history. The constructor fixes the base query. It takes rows of Order_tab of the
 * order document type, in created, accepted, delivered or shipped status, with the draft's type,
 * sales team and customer, leaving out the draft's own order. LoadItems lets a filter builder add
 * product-specific conditions, and OrderByDateDesc sets the sort. Load turns each returned ID into
 * a HistoricalProductOrderData bound to the same product.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public partial class HistoricalProductOrderDataCollection : BusinessObjectCollection<int, HistoricalProductOrderData>
    {
        private const string DataSourceStatement = @"
         Order_tab";

        /// <summary>
        /// Correlated subquery that yields one date per order. SQLite uses the first row of a
        /// scalar subquery, so with the descending order this is the latest log entry in created
        /// status, converted to local time.
        /// </summary>
        private const string SortedStatusCreatedStatement = @"
         (select datetime(Order_tabLog_C.ORDL_Date,'localtime')
            from Order_tabLog as Order_tabLog_C
           where Order_tabLog_C.ORD_TID = Order_tab.ORD_TID
             and Order_tabLog_C.ORDL_Status = @statusCreated
           order by Order_tabLog_C.ORDL_Date desc)";

        private const string OnlyOrderStatement = @"
         and Order_tab.ORD_IntType = @orderIntType ";

        private const string OnlyStatusStatement = @"
         and Order_tab.ORD_Status in (@statusCreated, @statusAccepted, @statusDelivered, @statusShipped)";

        /// <summary>
        /// Uses IS rather than =, so if the draft has no type and the parameter binds NULL, orders
        /// whose type is NULL match. The sales team and customer conditions use =, under which a
        /// NULL parameter matches no rows.
        /// </summary>
        private const string OnlyTypeStatement = @"
         and Order_tab.ORD_Type is @ordType";

        private const string OnlySalesTeamStatement = @"
         and Order_tab.ST_ID = @salesTeam";

        private const string OnlyCustomerStatement = @"
         and Order_tab.CUS_ID = @customerId";

        /// <summary>
        /// Excludes the draft's own order; IS NOT keeps every order when the draft's ID binds NULL.
        /// </summary>
        private const string OnlyOthersOrderStatement = @"
         and Order_tab.ORD_TID is not @originalOrderInternalID";

        private readonly Products.Product _product;

        /// <summary>
        /// This overload only supplies a new status-to-database-value converter.
        /// </summary>
        internal HistoricalProductOrderDataCollection(Products.Product product, OrderDraft order) :
            this(product, order, new OrderStatusToDbValueConverter())
        {

        }

        /// <summary>
        /// The four status parameters come from the converter, so the IN list compares against the
        /// stored text values of those statuses. Every fragment begins with "and", so the
        /// concatenation forms one conjunction.
        /// </summary>
        private HistoricalProductOrderDataCollection(Products.Product product, OrderDraft order, OrderStatusToDbValueConverter orderStatusToDbValueConverter) :
            base(
                "Order_tab.ORD_TID as OrderInternalId",
                DataSourceStatement,
                OnlyOrderStatement +
                OnlyStatusStatement +
                OnlyTypeStatement +
                OnlySalesTeamStatement +
                OnlyCustomerStatement +
                OnlyOthersOrderStatement,
                new DbStringParameter("orderIntType", DocumentTypes.OrderIntType),
                new DbStringParameter("statusCreated", orderStatusToDbValueConverter.Convert(OrderStatus.Created)),
                new DbStringParameter("statusAccepted", orderStatusToDbValueConverter.Convert(OrderStatus.Accepted)),
                new DbStringParameter("statusDelivered", orderStatusToDbValueConverter.Convert(OrderStatus.Delivered)),
                new DbStringParameter("statusShipped", orderStatusToDbValueConverter.Convert(OrderStatus.Shipped)),
                new DbIntParameter("ordType", order.Type?.CodelistItemInternalId),
                new DbIntParameter("salesTeam", order.SalesTeam?.SalesTeamInternalId),
                new DbIntParameter("customerId", order.Customer?.CustomerInternalId),
                new DbIntParameter("originalOrderInternalID", order.OrderInternalId))
        {
            _product = product;
        }

        public HistoricalProductOrderData GetHistoricalProductOrderDataAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public IEnumerable<int> LoadItems(HistoricalProductOrderDataCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.SetParametersForFilters(_product);

            return base.LoadItems(filterBuilder);
        }

        internal void OrderByDateDesc()
        {
            // Orders without a created log entry get a NULL sort key, which SQLite places last in
            // descending order. ORD_TID descending breaks ties between equal dates, highest ID
            // first.
            SetItemsOrder(
                new SortingDescription(SortedStatusCreatedStatement, SortingDirection.Descending),
                new SortingDescription("Order_tab.ORD_TID", SortingDirection.Descending));
        }

        /// <summary>
        /// Passes the collection's product to every item it builds from a loaded ID.
        /// </summary>
        protected override HistoricalProductOrderData Load(int primaryKey)
        {
            return new HistoricalProductOrderData(primaryKey, _product);
        }
    }
}
