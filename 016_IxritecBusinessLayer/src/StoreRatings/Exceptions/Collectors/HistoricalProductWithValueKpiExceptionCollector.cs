/*
 * Rebuilds stored product exceptions, each paired with an integer value, from XML. An Exception
 * descendant is kept when its Id parses, names an existing product and passes the category test.
 * Its Value attribute is parsed as the paired number. The pairs are returned as a
 * KpiProductWithValueException, or null when none remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class HistoricalProductWithValueKpiExceptionCollector : HistoricalKpiExceptionCollector
    {
        internal HistoricalProductWithValueKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository) : base(rootExceptionsElement, xmlConfigurationRepository)
        {
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<Tuple<Product, int>> productExceptions = new List<Tuple<Product, int>>();

            if (RootExceptionsElement != null)
            {
                foreach (XElement productElement in RootExceptionsElement.Descendants("Exception"))
                {
                    var attributeToParse = XmlConfigurationRepository.GetAttributeValue(productElement.Attribute("Id"));
                    int valueParsed;
                    // The TryParse result is ignored, so a missing or non-numeric Value leaves
                    // valueParsed at 0. For example, Value="abc" keeps the product paired with 0.
                    int.TryParse(XmlConfigurationRepository.GetAttributeValue(productElement.Attribute("Value")), out valueParsed);
                    // The value is parsed before the id check, so it is computed even for elements
                    // that are then dropped.
                    if (int.TryParse(attributeToParse, out int productId) && Product.CheckIfExists(productId))
                    {
                        Product product = new Product(productId);
                        if (IsProductFromProductCategory(product, productCategoryId))
                        {
                            productExceptions.Add(new Tuple<Product, int>(product, valueParsed));
                        }
                    }
                }
            }

            if (productExceptions.Count <= 0)
            {
                return null;
            }

            return new KpiProductWithValueException(productExceptions);
        }
    }
}
