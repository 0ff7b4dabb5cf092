/*
 * Builds optional filters for the compensation item query; the only filter here restricts items to
 * a single product.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class EditableCompensationItemCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        #region Constructors

        public EditableCompensationItemCollectionFilterBuilder()
		{
		} 

		#endregion

		#region Statements

		private const string OnlyProductStatement =
			@"
         and Product.PRD_ID = @productId";
		#endregion

		#region Methods

        /// <summary>
        /// The condition refers to Product, so it needs a query that joins that table, as the item
        /// collection does. A null product throws when its id is read.
        /// </summary>
        public void FilterCompensationItemsForProduct(Product product)
		{
			AddFilter(new Filter(
				OnlyProductStatement,
				new DbIntParameter("productId", product.ProductInternalId)));
        }
		#endregion
	}
}
