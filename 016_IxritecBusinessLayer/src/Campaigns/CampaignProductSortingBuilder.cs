/*
 * Adds an optional custom order sort to product sorting and supplies the extra join that this sort
 * needs. AddSortingByCustom sets a flag that GetJoinConditionStatement reads, so it must run first
 * for the join to appear.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.BusinessLayer.Campaigns
{
    public class CampaignProductSortingBuilder : ProductSortingBuilder
    {
        private bool _isAddedSortingByCustom;

        public void AddSortingByCustom(OrderDraft orderDraft, CustomOrderProductSorting customOrderProductSorting)
        {
            AddSorting(new SortingDescription(customOrderProductSorting.SortingStatement), orderDraft.OrderConfigurationRepository.Value.GetDefaultParameters(null, null));
            _isAddedSortingByCustom = true;
        }

        internal string GetJoinConditionStatement()
        {
            if (!_isAddedSortingByCustom)
            {
                return string.Empty;
            }

            // The left join on the same product id keeps every product row and exposes the
            // ProductCustomSorting alias to the sort.
            return "\r\n         left outer join Product as ProductCustomSorting \r\n           on ProductCustomSorting.PRD_ID = Product.PRD_ID";
        }
    }
}
