/*
 * Rebuilds stored general-info exceptions from XML and pairs each resolvable definition with the
 * Value, Target and FormattedValue attributes saved beside it. Before the loop, the root element's
 * Label attribute is copied into the parameters object, and the returned
 * CustomKpiGenInfoWithValueException carries that object. When the element is missing or no Type
 * resolves, the method returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class HistoricalCustomGenInfoWithValueKpiExceptionCollector : HistoricalKpiExceptionCollector
    {
        /// <summary>
        /// This object is changed in place: CollectKpiException writes Label into it, so the
        /// caller's instance also sees the stored label.
        /// </summary>
        private XmlCustomizationExceptionParameters _parameters;
        private readonly GenInfoDefinitionFactory _genInfoDefinitionFactory;

        internal HistoricalCustomGenInfoWithValueKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository,
            XmlCustomizationExceptionParameters parameters) : base(rootExceptionsElement, xmlConfigurationRepository)
        {
            _genInfoDefinitionFactory = new GenInfoDefinitionFactory();
            _parameters = parameters;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<Tuple<GenInfoDefinition, FormattedValue>> genInfoDefinitionExceptions = new List<Tuple<GenInfoDefinition, FormattedValue>>();
            
            if (RootExceptionsElement != null)
            {
                // Runs only when the root element exists, and it replaces whatever label the
                // parameters held before, even if no exception is then kept.
                _parameters.Label = XmlConfigurationRepository.GetAttributeValue(RootExceptionsElement.Attribute("Label"));
                foreach (XElement genInfoElement in RootExceptionsElement.Descendants("Exception"))
                {
                    string genInfoDefinitionKey = XmlConfigurationRepository.GetAttributeValue(genInfoElement.Attribute("Type"));
                    string genInfoValue = XmlConfigurationRepository.GetAttributeValue(genInfoElement.Attribute("Value"));
                    string genInfoTarget = XmlConfigurationRepository.GetAttributeValue(genInfoElement.Attribute("Target"));
                    // The display text is taken as stored and is not rebuilt from a message
                    // template.
                    string genInfoFormattedValue = XmlConfigurationRepository.GetAttributeValue(genInfoElement.Attribute("FormattedValue"));
                    // An unknown Type skips the element, and the attributes already read for it
                    // are discarded.
                    int? genInfoDefinitionDecisionKey = GenInfoDefinition.GetIfExists(genInfoDefinitionKey);
                    if (genInfoDefinitionDecisionKey != null)
                    {
                        GenInfoDefinition customersProximityDefinition = _genInfoDefinitionFactory.CreateGenInfo(genInfoDefinitionDecisionKey.Value);
                        genInfoDefinitionExceptions.Add(new Tuple<GenInfoDefinition, FormattedValue>(customersProximityDefinition, new FormattedValue(genInfoValue, genInfoFormattedValue, genInfoTarget)));
                    }
                }
            }
            
            if (genInfoDefinitionExceptions.Count <= 0)
            {
                return null;
            }
            
            return new CustomKpiGenInfoWithValueException(genInfoDefinitionExceptions, _parameters);
        }
    }
}
