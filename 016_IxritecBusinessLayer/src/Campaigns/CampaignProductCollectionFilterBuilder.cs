/*
 * Narrows a product filter for campaign products to those the given draft order can take. The
 * added SQL refers to MarkActRow from the outer query, as used by CampaignProductCollection. It
 * reuses CampaignProduct.OnlyOrderableProductsStatement for the maximum-unit and scale-unit
 * checks, so a change there applies both here and to CampaignProduct.IsOrderable.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.BusinessLayer.Campaigns
{
    /// <summary>
    /// Builds and holds the filter for <see cref="Product"/> objects.
    /// </summary>
    public class CampaignProductCollectionFilterBuilder : ProductCollectionFilterBuilder
    {
        #region Private constants

        /// <summary>
        /// Statement to filter only orderable products.
        /// </summary>
        private const string OnlyOrderableCampaignProductsStatement = @"
      and exists (select 1
                          from TemporaryOrderAvailableProducts
                          join MarkAct
                            on MarkAct.MA_ID = MarkActRow.MA_ID
                          join MarkActGroup
                            on MarkActGroup.MA_ID = MarkAct.MA_ID
                           and MarkActGroup.MAG_ID = MarkActRow.MAG_ID
                         where TemporaryOrderAvailableProducts.OrderInternalId = @OrderInternalId 
                           and TemporaryOrderAvailableProducts.ProductInternalId = MarkActRow.PRD_ID
                           " + CampaignProduct.OnlyOrderableProductsStatement + @"
                       )";

        #endregion       

        #region Public methods

        public void Merge(ProductCollectionFilterBuilder productCollectionFilterBuilder, bool mergeFields=false)
        {
            base.Merge(productCollectionFilterBuilder, mergeFields);
        }

        /// <summary>
        /// Allows only orderable products
        /// </summary>
        public void FilterOnlyOrderableCampaignProducts(OrderDraft orderDraft)
        {
            // Binds @OrderInternalId as a string to the draft's temporary order identifier.
            // MarkActGroup is inner-joined on MarkActRow.MAG_ID here, so a campaign row with no
            // group never passes this filter, whereas CampaignProduct's own IsOrderable query uses
            // a left join.
            this.AddFilter(new Filter(OnlyOrderableCampaignProductsStatement, new DbStringParameter("OrderInternalId", orderDraft.TemporaryOrderInternalId)));
        }

        #endregion
    }
}
