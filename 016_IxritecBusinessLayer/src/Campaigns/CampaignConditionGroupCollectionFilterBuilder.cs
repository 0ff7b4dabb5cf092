/*
 * Narrows a condition-group query to groups that contain a given product. It does this by adding a
 * correlated exists filter on MarkActConditionGroupProduct, keyed on the product's internal id.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Campaigns
{
	public class CampaignConditionGroupCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
	{
		/// <summary>
		/// The subquery is correlated on both MA_ID and MACG_ID, so the product appearing in a
		/// different group of the same campaign does not make this group match.
		/// </summary>
		private const string OnlyGroupWithProductStatement = @"
         and exists (select 1 
                     from MarkActConditionGroupProduct
                     where MarkActConditionGroupProduct.MA_ID = MarkActConditionGroup.MA_ID
                       and MarkActConditionGroupProduct.MACG_ID = MarkActConditionGroup.MACG_ID
                       and MarkActConditionGroupProduct.PRD_ID = @productId)";

		public void FilterGroupsWhereGroupContainsProduct(Product product)
		{
			AddFilter(new Filter(OnlyGroupWithProductStatement, new DbIntParameter("productId", product.ProductInternalId)));
		}
	}
}
