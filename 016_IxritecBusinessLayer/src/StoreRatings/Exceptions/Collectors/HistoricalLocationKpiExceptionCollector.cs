/*
 * Rebuilds stored location exceptions from XML without custom parameters. Each Exception
 * descendant whose Id parses as an integer becomes a Location tied to the given customer and
 * activity. The list is returned as a KpiLocationsException, or null when no id parses.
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
    internal class HistoricalLocationKpiExceptionCollector : HistoricalKpiExceptionCollector
    {
        private readonly Customer _customer;
        private readonly CustomerActivity _activity;

        internal HistoricalLocationKpiExceptionCollector(XElement rootExceptionsElement, XmlConfigurationRepository xmlConfigurationRepository, 
            Customer customer, CustomerActivity activity) : base(rootExceptionsElement, xmlConfigurationRepository)
        {
            _customer = customer;
            _activity = activity;
        }

        internal override KpiExceptionData CollectKpiException(int? productCategoryId)
        {
            List<Location> locationExceptions = new List<Location>();
            
            if (RootExceptionsElement != null)
            {
                foreach (XElement locationElement in RootExceptionsElement.Descendants("Exception"))
                {
                    // Non-numeric or missing ids are skipped, and no existence check is made on
                    // the parsed id.
                    if (int.TryParse(XmlConfigurationRepository.GetAttributeValue(locationElement.Attribute("Id")), out int locationId))
                    {
                        locationExceptions.Add(new Location(locationId, _customer, _activity));
                    }
                }
            }
            
            // Null tells the caller there are no stored locations to report.
            if (locationExceptions.Count <= 0)
            {
                return null;
            }
            
            return new KpiLocationsException(locationExceptions);
        }
    }
}
