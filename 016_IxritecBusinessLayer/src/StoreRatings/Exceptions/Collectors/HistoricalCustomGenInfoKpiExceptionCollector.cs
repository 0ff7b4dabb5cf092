/*
 * Rebuilds stored general-info exceptions from an XML element. Each Exception descendant names a
 * definition in its Type attribute, and each name that GetIfExists resolves is created through
 * GenInfoDefinitionFactory. The definitions are returned in a CustomKpiGenInfoException with the
 * stored parameters. When the element is missing or no Type resolves, the method returns null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class HistoricalCustomGenInfoKpiExceptionCollector : HistoricalKpiExceptionCollector
    {
        private readonly GenInfoDefinitionFactory _genInfoDefinitionFactory;
        private readonly XmlCustomizationExceptionParameters _parameters;

        internal HistoricalCustomGenInfoKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository,
            XmlCustomizationExceptionParameters parameters) : base(rootExceptionsElement, xmlConfigurationRepository)
        {
            // One factory instance is created per collector and reused for every Exception
            // element.
            _genInfoDefinitionFactory = new GenInfoDefinitionFactory();
            _parameters = parameters;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<GenInfoDefinition> genInfoDefinitionExceptions = new List<GenInfoDefinition>();
            
            if (RootExceptionsElement != null)
            {
                // Descendants matches Exception elements at any depth, not only direct children.
                foreach (XElement genInfoElement in RootExceptionsElement.Descendants("Exception"))
                {
                    // GetIfExists turns the Type text into a decision key, or returns null when no
                    // definition matches, in which case the element is skipped.
                    int? genInfoDefinitionDecisionKey = GenInfoDefinition.GetIfExists(XmlConfigurationRepository.GetAttributeValue(genInfoElement.Attribute("Type")));
                    if (genInfoDefinitionDecisionKey != null)
                    {
                        GenInfoDefinition customersProximityDefinition = _genInfoDefinitionFactory.CreateGenInfo(genInfoDefinitionDecisionKey.Value);
                        genInfoDefinitionExceptions.Add(customersProximityDefinition);
                    }
                }
            }
            
            // Returning null tells the caller that nothing resolvable was stored.
            if (genInfoDefinitionExceptions.Count <= 0)
            {
                return null;
            }
            
            return new CustomKpiGenInfoException(genInfoDefinitionExceptions, _parameters);
        }
    }
}
