/*
 * Rebuilds stored product exceptions from XML without custom parameters. An Exception descendant
 * is kept when its Id parses, names an existing product and, if a category is given, lies within
 * that category. The products are returned as a KpiProductException, or null when none remain.
 */
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class HistoricalProductKpiExceptionCollector : HistoricalKpiExceptionCollector
    {
        internal HistoricalProductKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository) : base(rootExceptionsElement, xmlConfigurationRepository)
        {
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<Product> productExceptions = new List<Product>();
            
            if (RootExceptionsElement != null)
            {
                foreach (XElement productElement in RootExceptionsElement.Descendants("Exception"))
                {
                    // The && short-circuits, so existence is only checked for ids that parse, and
                    // the Product is only built for existing ids.
                    if (int.TryParse(XmlConfigurationRepository.GetAttributeValue(productElement.Attribute("Id")), out int productId) && Product.CheckIfExists(productId))
                    {
                        Product product = new Product(productId);
                        // The category test needs the built Product because it reads the product's
                        // category path.
                        if (IsProductFromProductCategory(product, productCategoryId))
                        {
                            productExceptions.Add(product);
                        }
                    }
                }
            }
            
            if (productExceptions.Count <= 0)
            {
                return null;
            }
            
            return new KpiProductException(productExceptions);
        }
    }
}
