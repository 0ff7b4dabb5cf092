/*
 * Adds order-specific product sortings that rank by template order row sequence, by the sequence
 * in which products were entered on the current order, or by a configured custom expression. The
 * template field refers to the TemplateOrder alias joined by OrderProductCollection. A custom
 * sorting also requires the ProductCustomSorting join returned by GetJoinConditionStatement.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Products
{
    public class OrderProductSortingBuilder : ProductSortingBuilder
    {
        internal const string ProductCustomSortingStatement = @"
         left outer join Product as ProductCustomSorting 
           on ProductCustomSorting.PRD_ID = Product.PRD_ID";
        /// <summary>
        /// Set by AddSortingByCustom and never reset, so the extra join stays for this builder's
        /// lifetime.
        /// </summary>
        private bool _isAddedSortingByCustom;
        /// <summary>
        /// Takes the template's lowest sequence number for the product. Products missing from the
        /// template, or with a null sequence, get 2147483648, one above the largest int, so they
        /// sort after every sequenced product in ascending order.
        /// </summary>
        private const string TemplateSequenceNumberSortingField = @"
         coalesce((select coalesce(OrderRow.ORDR_SeqNo,2147483648)
           from OrderRow
          where OrderRow.ORD_TID = TemplateOrder.ORD_TID 
            and OrderRow.PRD_ID = Product.PRD_ID
            order by OrderRow.ORDR_SeqNo limit 1),2147483648)";
        private const string OrderedSequenceSortingField = @"
         coalesce((select min(TemporaryOrderItem.SequenceNumber) 
                     from TemporaryOrderItem
                    where TemporaryOrderItem.ProductInternalId = Product.PRD_ID 
                      and TemporaryOrderItem.Quantity > 0 
                      and TemporaryOrderItem.OrderInternalID = @orderInternalId), 2147483648)";

        public void AddSortingByTemplateSequenceNumber(SortingDirection direction)
        {
            AddSorting(new SortingDescription(TemplateSequenceNumberSortingField, direction), null);
        }

        public void AddSortingByAsOrderedSequence(SortingDirection direction)
        {
            AddSorting(new SortingDescription(OrderedSequenceSortingField, direction), null);
        }

        public void AddSortingByCustom(OrderDraft orderDraft, CustomOrderProductSorting customOrderProductSorting)
        {
            // The direction is null because the custom statement is used as given. Its parameters
            // are the order configuration's defaults.
            AddSorting(new SortingDescription(customOrderProductSorting.SortingStatement, null), orderDraft.OrderConfigurationRepository.Value.GetDefaultParameters(null, null));
            _isAddedSortingByCustom = true;
        }

        internal string GetJoinConditionStatement()
        {
            return !_isAddedSortingByCustom ? string.Empty : ProductCustomSortingStatement;
        }
    }
}
