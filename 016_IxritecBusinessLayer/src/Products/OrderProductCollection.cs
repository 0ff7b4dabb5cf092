/*
 * Product collection for an order draft that applies an OrderProductSortingBuilder's sortings,
 * parameters and joins before loading filtered product ids. It joins the draft's template order
 * under the alias TemplateOrder, which the builder's template-sequence sorting field refers to.
 * Each product is created as an OrderProduct bound to the same draft.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class OrderProductCollection : ProductCollectionBase<OrderProduct>
    {
        private const string TemplateOrderStatement = @"
         left outer join Order_tab as TemplateOrder 
           on TemplateOrder.ORD_TID = @templateId";
        private readonly OrderDraft _orderDraft;

        internal OrderProductCollection(OrderDraft orderDraft)
            : base(orderDraft)
        {
            _orderDraft = orderDraft;
        }

        public IEnumerable<int> LoadItems(ProductCollectionFilterBuilder filterBuilder, OrderProductSortingBuilder sortingBuilder)
        {
            // Clearing first keeps sorting parameters from an earlier call from piling up when the
            // collection is reloaded.
            ClearSortingParameter();
            foreach (var orderProductSortingBuilderDbParameter in sortingBuilder.GetDbParameters()) {
                AddSortingParameter(orderProductSortingBuilderDbParameter);
            }
            // The TemplateOrder join is always added because sorting expressions may reference it.
            // The builder adds its ProductCustomSorting join only when a custom sorting was
            // registered.
            SetJoinConditionStatement(TemplateOrderStatement + sortingBuilder.GetJoinConditionStatement(),
                new DbIntParameter("templateId", _orderDraft.TemplateInternalId));
            SetItemsOrder(sortingBuilder.GetSortings());
            return LoadItems(filterBuilder);
        }

        public OrderProductCollection Clone()
        {
            // Returns a fresh collection for the same draft; loaded items and sorting setup are
            // not carried over by this code.
            return new OrderProductCollection(_orderDraft);
        }

        protected override OrderProduct CreateInstance(int productId)
        {
            return new OrderProduct(productId, _orderDraft);
        }
    }
}
