/*
 * Base for collectors that rebuild exceptions from stored XML. It holds the root exceptions
 * element and the repository used to read attributes, and offers a category test shared by the
 * product collectors. Subclasses iterate RootExceptionsElement themselves and treat a null element
 * as having no exceptions.
 */
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal abstract class HistoricalKpiExceptionCollector : KpiExceptionCollector
    {
        protected readonly XElement RootExceptionsElement;
        protected readonly XmlConfigurationRepository XmlConfigurationRepository;

        protected HistoricalKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository)
        {
            RootExceptionsElement = rootExceptionsElement;
            XmlConfigurationRepository = xmlConfigurationRepository;
        }

        /// <summary>
        /// Returns true when no category is given. Otherwise the product's category IdPath must
        /// start with the given category's IdPath, so that category and any category whose path
        /// extends it pass. A new ProductCategory is loaded on each call.
        /// </summary>
        protected bool IsProductFromProductCategory(Product product, int? productCategoryId)
        {
            bool isPartOfProductCategory = true;
            if (productCategoryId != null)
            {
                ProductCategory productCategory = new ProductCategory(productCategoryId.Value);
                if (!product.GetProductCategory().IdPath.StartsWith(productCategory.IdPath))
                {
                    isPartOfProductCategory = false;
                }
            }

            return isPartOfProductCategory;
        }
    }
}
