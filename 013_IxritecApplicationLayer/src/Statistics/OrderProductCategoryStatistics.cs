/*
 * Holds one product-category row of order statistics, either a named category or an Other bucket
 * with no category. Code in the same assembly sets its Value and CategoriesCount after
 * construction.
 */
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Statistics
{
    public class OrderProductCategoryStatistics
    {
        private readonly ProductCategory _productCategory;
        private readonly TypeOfOrderProductCategoryStatistics _type;

        internal OrderProductCategoryStatistics(ProductCategory productCategory)
        {
            _productCategory = productCategory;
            _type = TypeOfOrderProductCategoryStatistics.OrderProductCategory;

            CategoriesCount = 1;
        }

        /// <summary>
        /// Builds the Other bucket, so ProductCategory stays null here; CategoriesCount starts at 1
        /// in both constructors.
        /// </summary>
        internal OrderProductCategoryStatistics()
        {
            _type = TypeOfOrderProductCategoryStatistics.Other;

            CategoriesCount = 1;
        }

        public ProductCategory ProductCategory
        {
            get { return _productCategory; }
        }

        public TypeOfOrderProductCategoryStatistics Type
        {
            get { return _type; }
        }

        public decimal Value { get; internal set; }

        public int CategoriesCount { get; internal set; }
    }
}
