/*
 * Rebuilds stored location exceptions from XML for one customer and activity. Each Exception
 * descendant whose Id attribute parses as an integer becomes a Location bound to that customer and
 * activity. The root Label attribute is first written into the shared parameters. The list is
 * returned as a CustomKpiLocationException, or null when no id parses.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions.Collectors
{
    internal class HistoricalCustomLocationKpiExceptionCollector : HistoricalKpiExceptionCollector
    {
        private readonly Customer _customer;
        private readonly CustomerActivity _activity;
        private XmlCustomizationExceptionParameters _parameters;

        internal HistoricalCustomLocationKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository,
            XmlCustomizationExceptionParameters parameters, Customer customer, CustomerActivity activity) : base(rootExceptionsElement, xmlConfigurationRepository)
        {
            _parameters = parameters;
            _customer = customer;
            _activity = activity;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<Location> locationExceptions = new List<Location>();
            
            if (RootExceptionsElement != null)
            {
                // The label is written even when no location survives, so the parameters keep the
                // stored label although the method returns null.
                _parameters.Label = XmlConfigurationRepository.GetAttributeValue(RootExceptionsElement.Attribute("Label"));
                foreach (XElement locationElement in RootExceptionsElement.Descendants("Exception"))
                {
                    // Ids that fail to parse are skipped. No existence check or category filter is
                    // applied, so any integer is accepted.
                    if (int.TryParse(XmlConfigurationRepository.GetAttributeValue(locationElement.Attribute("Id")), out int locationId))
                    {
                        locationExceptions.Add(new Location(locationId, _customer, _activity));
                    }
                }
            }
            
            if (locationExceptions.Count <= 0)
            {
                return null;
            }
            
            return new CustomKpiLocationException(locationExceptions, _parameters);
        }
    }
}
