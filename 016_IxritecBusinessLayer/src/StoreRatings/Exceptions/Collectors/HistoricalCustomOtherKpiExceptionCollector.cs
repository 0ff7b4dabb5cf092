/*
 * Rebuilds stored free-text exceptions from XML. After copying the root's Label into the
 * parameters, it collects the Label attribute of every Exception descendant. The labels are
 * returned in a CustomKpiOtherException, or null when there are no Exception elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class HistoricalCustomOtherKpiExceptionCollector : HistoricalKpiExceptionCollector
    {
        private XmlCustomizationExceptionParameters _parameters;
        
        internal HistoricalCustomOtherKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository, 
            XmlCustomizationExceptionParameters parameters) : base(rootExceptionsElement, xmlConfigurationRepository)
        {
            _parameters = parameters;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<string> otherExceptions = new List<string>();
            
            if (RootExceptionsElement != null)
            {
                _parameters.Label = XmlConfigurationRepository.GetAttributeValue(RootExceptionsElement.Attribute("Label"));
                foreach (XElement exceptionElement in RootExceptionsElement.Descendants("Exception"))
                {
                    // Every Exception element adds an entry whatever its Label holds, so the list
                    // length equals the number of elements found.
                    string exceptionLabel = XmlConfigurationRepository.GetAttributeValue(exceptionElement.Attribute("Label"));
                    otherExceptions.Add(exceptionLabel);
                }
            }
            
            // Null signals that the stored XML held no exception entries.
            if (otherExceptions.Count <= 0)
            {
                return null;
            }
            
            return new CustomKpiOtherException(otherExceptions, _parameters);
        }
    }
}
