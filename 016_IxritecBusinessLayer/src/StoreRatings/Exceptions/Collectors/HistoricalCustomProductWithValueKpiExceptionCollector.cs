/*
 * Rebuilds stored product exceptions together with their saved Value, Target and FormattedValue
 * attributes. The root Label is first copied into the shared parameters. Each Exception descendant
 * is then kept only if its Id parses, names an existing product and passes the category test. Kept
 * entries are paired with a FormattedValue built from the stored strings. The result is a
 * CustomKpiProductWithValueException, or null when no entry survives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class HistoricalCustomProductWithValueKpiExceptionCollector : HistoricalKpiExceptionCollector
    {
        private XmlCustomizationExceptionParameters _parameters;
        
        internal HistoricalCustomProductWithValueKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository,
            XmlCustomizationExceptionParameters parameters) : base(rootExceptionsElement, xmlConfigurationRepository)
        {
            _parameters = parameters;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<Tuple<Product, FormattedValue>> productExceptions = new List<Tuple<Product, FormattedValue>>();
            
            if (RootExceptionsElement != null)
            {
                // Overwrites the label on the caller's parameters object even when the method
                // later returns null.
                _parameters.Label = XmlConfigurationRepository.GetAttributeValue(RootExceptionsElement.Attribute("Label"));
                foreach (XElement productElement in RootExceptionsElement.Descendants("Exception"))
                {
                    string productIdFound = XmlConfigurationRepository.GetAttributeValue(productElement.Attribute("Id"));
                    string attributeValue = XmlConfigurationRepository.GetAttributeValue(productElement.Attribute("Value"));
                    string attributeTarget = XmlConfigurationRepository.GetAttributeValue(productElement.Attribute("Target"));
                    // All four attributes are read before the id is checked, so they are read even
                    // for elements that are then dropped.
                    string attributeFormattedValue = XmlConfigurationRepository.GetAttributeValue(productElement.Attribute("FormattedValue"));
                    
                    if (int.TryParse(productIdFound, out int productId) && Product.CheckIfExists(productId))
                    {
                        Product product = new Product(productId);
                        // With a null productCategoryId this test always passes, so every existing
                        // product is kept.
                        if (IsProductFromProductCategory(product, productCategoryId))
                        {
                            // The value, display text and target are passed on as stored; none of
                            // them is parsed or checked here.
                            productExceptions.Add(new Tuple<Product, FormattedValue>(product, new FormattedValue(attributeValue, attributeFormattedValue, attributeTarget)));
                        }
                    }
                }
            }
            
            if (productExceptions.Count <= 0)
            {
                return null;
            }

            return new CustomKpiProductWithValueException(productExceptions, _parameters);
        }
    }
}
