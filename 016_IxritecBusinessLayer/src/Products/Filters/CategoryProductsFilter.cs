/*
 * Restricts a product query to products whose category ID path starts with the given category
 * path, which takes in that category and every category whose path extends it. The constructor
 * hands the base Filter an " and <key> in (subquery)" fragment with one string parameter, to
 * follow an existing where condition.
 */
namespace Ixritec.BusinessLayer.Products.Filters
{
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;

    /// <summary>
    /// Represents the instance that allows to filter the products 
    /// by their product category.
    /// </summary>
    internal class CategoryProductsFilter : Filter
    {
        private const string ProductsWhereCategoryStatement = @"
         select Product.PRD_ID 
           from Product 
                join ProdCat 
                  on (    Product.PRC_ID = ProdCat.PRC_ID 
                      and ProdCat.PRC_IDPATH like (@productCategoryFilterPath || '%')
                      )";

        /// <summary>
        /// Creates new instance of CategoryProductsFilter class.
        /// </summary>
        internal CategoryProductsFilter(string productCategoryPath, string primaryKeyField) : base(
            $@" and {primaryKeyField} in (
         select Product.PRD_ID 
           from Product 
                join ProdCat 
                  on (    Product.PRC_ID = ProdCat.PRC_ID 
                      and ProdCat.PRC_IDPATH like (@productCategoryFilterPath || '%')
                      ))",
            new DbStringParameter("@productCategoryFilterPath", productCategoryPath, true))
        {
        }
    }
}
