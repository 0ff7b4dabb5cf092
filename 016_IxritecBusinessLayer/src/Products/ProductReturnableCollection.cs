/*
 * Lists the returnables linked to one product, keyed by PR_ReturnableID and filtered by the
 * product id. Load builds each item as a ProductReturnable for that product and returnable.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductReturnableCollection : BusinessObjectCollection<int, ProductReturnable>
    {
        private const string OnlyProductsStatement = @"
         and ProductReturnable.PR_ProductID = @prdId";

        private readonly int _productInternalId;

        internal ProductReturnableCollection(Product product) : base("PR_ReturnableID", "ProductReturnable", OnlyProductsStatement, new DbIntParameter("prdId", product.ProductInternalId))
        {
            _productInternalId = product.ProductInternalId;
            // Sorts by quantity ascending and breaks ties by returnable id. For example,
            // quantities 2, 1 and 1 with ids 8, 4 and 3 come out in id order 3, 4, 8.
            SetItemsOrder(new SortingDescription("ProductReturnable.PR_ProductQty", SortingDirection.Ascending),
                          new SortingDescription("ProductReturnable.PR_ReturnableID", SortingDirection.Ascending));
        }

        public ProductReturnable GetProductReturnableAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        public ProductReturnable GetProductReturnable(int productReturnableInternalId)
        {
            return GetObjectByInternalId(productReturnableInternalId);
        }

        protected override ProductReturnable Load(int primaryKey)
        {
            return new ProductReturnable(_productInternalId, primaryKey);
        }
    }
}
