/*
 * Lists the row IDs (ORDR_ID) of one order that belong to one product and loads each as a
 * HistoricalProductOrderedQuantity. The order ID and product are kept so Load can pass them,
 * together with each row ID, to the item constructor, which queries that row.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    public class HistoricalProductOrderedQuantityCollection : BusinessObjectCollection<int, HistoricalProductOrderedQuantity>
    {
        private const string DataSourceStatement = @"
         OrderRow";

        private const string OnlyOrderStatement = @" AND
         OrderRow.ORD_TID = @ordTid";

        private const string OnlyProductStatement = @"
         and OrderRow.PRD_ID = @productId";

        private readonly int _orderInternalId;
        private readonly Products.Product _product;

        /// <summary>
        /// product.ProductInternalId is read here, so the product must not be null when the
        /// collection is created.
        /// </summary>
        internal HistoricalProductOrderedQuantityCollection(int orderInternalId, Products.Product product) :
            base("ORDR_ID", DataSourceStatement, OnlyOrderStatement + OnlyProductStatement,
                                    new DbIntParameter("ordTid", orderInternalId),
                                    new DbIntParameter("productId", product.ProductInternalId))
        {
            _orderInternalId = orderInternalId;
            _product = product;
        }

        public HistoricalProductOrderedQuantity GetHistoricalProductOrderQuanityAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        protected override HistoricalProductOrderedQuantity Load(int primaryKey)
        {
            return new HistoricalProductOrderedQuantity(_orderInternalId, primaryKey, _product);
        }
    }
}
