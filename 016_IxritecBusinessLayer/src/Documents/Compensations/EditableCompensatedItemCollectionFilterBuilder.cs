/*
 * Builds extra load filters for the editable compensated item collection.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public class EditableCompensatedItemCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        #region SQL Statements
        private const string OnlyProductStatement =
           @"
         and Product.PRD_ID = @productId";

        #endregion

        #region Public methods
        /// <summary>
        /// Adds a condition on Product.PRD_ID, which the collection's Product join supplies, so
        /// only this product's items load.
        /// </summary>
        public void FilterCompensatedItemsForProduct(Product product)
        {
            AddFilter(new Filter(OnlyProductStatement, new DbIntParameter("productId", product.ProductInternalId)));
        }
        #endregion
    }
}
