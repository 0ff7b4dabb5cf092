/*
 * Narrows a product filter for campaign condition-group products to those the given draft order
 * can take. The added SQL begins with "and" and refers to MarkActConditionGroupProduct from the
 * outer query, so it only fits a query built on that table, as
 * CampaignConditionProductCollection's is. A product must be listed in
 * TemporaryOrderAvailableProducts for the order. For a non-scaled campaign (MA_ScaledCampaign =
 * 0), the campaign and group minimums must each either be unset (quantity and unit both null) or
 * have a unit that matches one of the product's ProdPackU names. For a scaled campaign (1), a
 * ProdPackU name must equal the group's scale unit.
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
    public class CampaignConditionProductCollectionFilterBuilder : ProductCollectionFilterBuilder
    {
        #region Private constants

        /// <summary>
        /// Statement to filter only orderable products.
        /// </summary>
        private const string OnlyOrderableCampaignConditionProductsStatement = @"
      and exists (select 1
                          from TemporaryOrderAvailableProducts
                          join MarkAct
                            on MarkAct.MA_ID = MarkActConditionGroupProduct.MA_ID
                          join MarkActConditionGroup
                            on MarkActConditionGroup.MA_ID = MarkAct.MA_ID
                           and MarkActConditionGroup.MACG_ID = MarkActConditionGroupProduct.MACG_ID
                         where TemporaryOrderAvailableProducts.OrderInternalId = @OrderInternalId 
                           and TemporaryOrderAvailableProducts.ProductInternalId = MarkActConditionGroupProduct.PRD_ID
                           
       and (    (   (   (    MarkAct.MA_ConditionProductsMinQty is null 
                         and MarkAct.MA_ConditionProductsMinQtyUnit is null)
                     or (exists (select 1
                                 from ProdPackU as ProdPackUMin
                                 where ProdPackUMin.PRD_ID = TemporaryOrderAvailableProducts.ProductInternalId
                                   and ProdPackUMin.PPU_Name = MarkAct.MA_ConditionProductsMinQtyUnit))
                     )
                 and (  (    MarkActConditionGroup.MACG_MinQty is null 
                         and MarkActConditionGroup.MACG_MinQtyUnit is null)
                     or (exists (select 1
                                 from ProdPackU as ProdPackUMinGroup
                                 where ProdPackUMinGroup.PRD_ID = TemporaryOrderAvailableProducts.ProductInternalId
                                   and ProdPackUMinGroup.PPU_Name = MarkActConditionGroup.MACG_MinQtyUnit))
                      )
                 and MarkAct.MA_ScaledCampaign = 0
                 )
              or (    exists (select 1
                               from ProdPackU as ProdPackUMinGroup
                               where ProdPackUMinGroup.PRD_ID = TemporaryOrderAvailableProducts.ProductInternalId
                                 and ProdPackUMinGroup.PPU_Name = (select MACGS_ScaleUnit 
                                                                   from MarkActConditionGroupScale 
                                                                   where     MarkActConditionGroupScale.MA_ID = MarkActConditionGroup.MA_ID
                                                                         and MarkActConditionGroupScale.MACG_ID = MarkActConditionGroup.MACG_ID))
                  and MarkAct.MA_ScaledCampaign = 1
                  )
           )
                       )";

        #endregion

        #region Public methods

        /// <summary>
        /// Passes both arguments unchanged to the base builder's Merge; mergeFields defaults to
        /// false.
        /// </summary>
        public void Merge(ProductCollectionFilterBuilder productCollectionFilterBuilder, bool mergeFields = false)
        {
            base.Merge(productCollectionFilterBuilder, mergeFields);
        }

        /// <summary>
        /// Allows only orderable products
        /// </summary>
        public void FilterOnlyOrderableCampaignconditionProducts(OrderDraft orderDraft)
        {
            // Appends the orderable-product condition and binds @OrderInternalId as a string to
            // the draft's temporary order identifier, so the result depends on what
            // TemporaryOrderAvailableProducts holds for that order. Example: in a non-scaled
            // campaign, a group with MACG_MinQtyUnit 'Box' and a null MACG_MinQty keeps a product
            // only if it has a ProdPackU row named 'Box'. A minimum quantity set with a null unit
            // excludes every product, because the null-pair check fails and PPU_Name = null never
            // matches.
            this.AddFilter(new Filter(OnlyOrderableCampaignConditionProductsStatement, new DbStringParameter("OrderInternalId", orderDraft.TemporaryOrderInternalId)));
        }

        #endregion
    }
}
