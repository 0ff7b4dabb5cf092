/*
 * Lists the normal-type rows of one order sorted by sequence number, optionally only rows with a
 * positive quantity. The base collection receives the row id column, the joined sources, the order
 * filter and its parameters. Each item is created through Load, which builds a ReadOnlyOrderItem
 * that runs its own row query. Filtered loading first passes the order's customer, wholesaler and
 * sales team to the filter builder, then applies its WITH statement, then loads.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class ReadOnlyOrderItemCollection : BusinessObjectCollection<int, ReadOnlyOrderItem>
    {
        #region Private Constants

        /// <summary>
        /// ProductST is joined for the order's own sales team only.
        /// </summary>
        private const string DataSourceStatement
         = @"
         OrderRow 
            join Order_tab
              on Order_tab.ORD_TID = OrderRow.ORD_TID
            left outer join Product 
              on Product.PRD_ID = OrderRow.PRD_ID         
            left outer join ProductST
              on ProductST.PRD_ID = OrderRow.PRD_ID
             and ProductST.ST_ID = Order_tab.ST_ID";

        private const string OnlyOrderRowStatement
         = @" AND
         OrderRow.ORD_TID = @ordTid
         AND OrderRow.ORDR_IntType = @normalItemIntType";

        /// <summary>
        /// Drops rows with zero or negative quantity when onlyOrdered is set.
        /// </summary>
        private const string OnlyOrdered
            = " and OrderRow.ORDR_Qty > 0";
        #endregion

        #region Private Properties

        private readonly bool _onlyOrdered;
        private readonly Order _order;

        #endregion

        #region Constructors

        internal ReadOnlyOrderItemCollection(Order order, bool onlyOrdered)
            : base("OrderRow.ORDR_ID as OrderRowId", DataSourceStatement, OnlyOrderRowStatement, new DbParameter[]
                  {
                    new DbIntParameter("ordTid", order.OrderInternalId.GetValueOrDefault()),
                    new DbIntParameter("normalItemIntType", OrderItemIntType.Normal.GetHashCode())
                  })
        {
            _onlyOrdered = onlyOrdered;
            if (_onlyOrdered)
            {
                AddDefaultCondition(OnlyOrdered);
            }
            SetItemsOrder(new SortingDescription[] { new SortingDescription("ORDR_SeqNo", SortingDirection.Ascending) });
            _order = order;
        }

        #endregion

        public ReadOnlyOrderItem GetOrderItem(int orderRowInternalId)
        {
            return GetObjectByInternalId(orderRowInternalId);
        }

        public ReadOnlyOrderItem GetOrderItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Creates a fresh collection with the same order and flag; items already loaded are not
        /// copied.
        /// </summary>
        public ReadOnlyOrderItemCollection Clone()
        {
            return new ReadOnlyOrderItemCollection(_order, _onlyOrdered);
        }

        public IEnumerable<int> LoadItems(ReadOnlyOrderItemCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.SetParametersForFilters(_order.Customer, _order.WholesalerInternal.Value, _order.SalesTeam);
            SetWithStatement(filterBuilder.GetWithStatement());
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Each key loads one full item with its own database query.
        /// </summary>
        protected override ReadOnlyOrderItem Load(int primaryKey)
        {
            return new ReadOnlyOrderItem(_order, primaryKey);
        }
    }
}
