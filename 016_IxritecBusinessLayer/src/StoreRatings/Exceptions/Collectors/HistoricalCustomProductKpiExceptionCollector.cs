/*
 * Rebuilds stored product exceptions from XML. It first writes the root Label into the parameters.
 * It then keeps each Exception descendant whose Id parses, names an existing product and, when a
 * category is given, falls within that category. The products go into a CustomKpiProductException,
 * or null is returned when none remain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class HistoricalCustomProductKpiExceptionCollector : HistoricalKpiExceptionCollector
    {
        private XmlCustomizationExceptionParameters _parameters;
        
        internal HistoricalCustomProductKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository,
                XmlCustomizationExceptionParameters parameters) : base(rootExceptionsElement, xmlConfigurationRepository)
        {
            _parameters = parameters;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<Product> productExceptions = new List<Product>();
            
            if (RootExceptionsElement != null)
            {
                _parameters.Label = XmlConfigurationRepository.GetAttributeValue(RootExceptionsElement.Attribute("Label"));
                foreach (XElement productElement in RootExceptionsElement.Descendants("Exception"))
                {
                    // The && short-circuits, so CheckIfExists runs only for ids that parse.
                    if (int.TryParse(XmlConfigurationRepository.GetAttributeValue(productElement.Attribute("Id")), out int productId) && Product.CheckIfExists(productId))
                    {
                        Product product = new Product(productId);
                        // The Product is built before the category test because that test reads
                        // the product's category path.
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
            
            return new CustomKpiProductException(productExceptions, _parameters);
        }
    }
}
