using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
    /// <summary>
    /// Designates which location to use as the activity start/ends point for the planning.
    /// </summary>
    public class ActivityPlanningConfiguration
    {
        #region Fields

        /// <summary>
        /// Name of the Activity Planning configuration
        /// </summary>
        private const string ActivityPlanningNameCfg = "ActivityPlanning";

        /// <summary>
        /// Version of the XML
        /// </summary>
        private const string XmlVersion = "1.0";

        /// <summary>
        /// Encoding of the XML
        /// </summary>
        private const string XmlEncoding = "UTF-8";

        /// <summary>
        /// Node which contains the whole configuration
        /// </summary>
        private const string ConfigurationNode = "Configuration";

        /// <summary>
        /// Node which contains whole Activity Planning configuration 
        /// </summary>
        private const string ActivityPlanningNode = "ActivityPlanning";

        /// <summary>
        /// Node which contains route optimisation settings 
        /// </summary>
        private const string RouteOptimisationNode = "RouteOptimisation";

        /// <summary>
        /// Attribute with information for whether selected option is active or not
        /// </summary>
        private const string ActiveAttribute = "Active";

        /// <summary>
        /// A value for the <c>ActiveAttribute</c> signifying that the feature is active
        /// </summary>
        private const string TrueValue = "true";

        /// <summary>
        /// A value for the <c>ActiveAttribute</c> signifying that the feature is not active
        /// </summary>
        private const string FalseValue = "false";

        /// <summary>
        /// Attribute which defines from which point daily routes should start 
        /// </summary>
        private const string StartDailyRoutesAttribute = "StartDailyRoutes";

        /// <summary>
        /// Attribute which defines from which point daily routes should end
        /// </summary>
        private const string EndDailyRoutesAttribute = "EndDailyRoutes";

        /// <summary>
        /// Value of the <c>StartDailyRoutesAttribute</c> or <c>EndDailyRoutesAttribute</c> attributes which signifies that
        /// planning should start/end at the customers location.
        /// </summary>
        private const string CustomerValue = "Customer";

        /// <summary>
        /// Value of the <c>StartDailyRoutesAttribute</c> or <c>EndDailyRoutesAttribute</c> attributes which signifies that
        /// planning should start/end at the home location.
        /// </summary>
        private const string HomeValue = "Home";

        /// <summary>
        /// Value of the <c>StartDailyRoutesAttribute</c> or <c>EndDailyRoutesAttribute</c> attributes which signifies that
        /// planning should start/end at the main depot.
        /// </summary>
        private const string DepotValue = "Depot";

        /// <summary>
        /// Node which contains the definitions of the special locations used when planning (Home and Depot)
        /// </summary>
        private const string LocationsNode = "Locations";

        /// <summary>
        /// Node which defines the location of the home for the planner
        /// </summary>
        private const string HomeNode = "Home";

        /// <summary>
        /// Node which defines the location of the depot for the planner
        /// </summary>
        private const string DepotNode = "Depot";

        /// <summary>
        /// Attribute which defines the address of the <c>HomeNode</c> or <c>DepotNode</c>
        /// </summary>
        private const string AddressAttribute = "Address";

        /// <summary>
        /// Attribute which defines the latitude of the <c>HomeNode</c> or <c>DepotNode</c>
        /// </summary>
        private const string LatitudeAttribute = "Latitude";

        /// <summary>
        /// Attribute which defines the longitude of the <c>HomeNode</c> or <c>DepotNode</c>
        /// </summary>
        private const string LongitudeAttribute = "Longitude";

        /// <summary>
        /// User under which the configuration is saved to the DB.
        /// </summary>
        private readonly User _user;

        /// <summary>
        /// Provides functionality related to saving and loading XML documents.
        /// </summary>
        private readonly XmlConfigurationRepository _xmlConfigurationRepository;

        /// <summary>
        /// The main <c>XDocument</c> containing the Active planning configuration.
        /// </summary>
        private XDocument _configuration;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates the Activity Planning configuration for the supplied user.
        /// </summary>
        /// <param name="user">User whose Activity Planning configuration should be read.</param>
        internal ActivityPlanningConfiguration(User user)
        {
            // The repository is created once per instance, but the configuration itself is
            // reloaded on every access, so this object holds no cached settings between calls.
            _xmlConfigurationRepository = new XmlConfigurationRepository();
            _user = user;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Gets whether travel speeds should be used for estimating the travel times between activities
        /// </summary>
        public bool GetUseTravelTimes()
        {
            // A missing route optimisation element or Active attribute means travel times are not
            // used.
            var useTravelTimes = false;

            var routeOptimisationElement = GetRouteOptimisationElement();

            var useTravelTimesAttributeValue = _xmlConfigurationRepository.GetAttributeValue(routeOptimisationElement.Attribute(ActiveAttribute));
            if (useTravelTimesAttributeValue != null)
            {
                // The comparison is ordinal and case-sensitive, so only the exact text "true"
                // enables the feature; "True" or "1" read as false.
                useTravelTimes = useTravelTimesAttributeValue.Equals(TrueValue);
            }

            return useTravelTimes;
        }

        /// <summary>
        /// Sets the value whether travel speeds should be used for estimating the travel times between activities
        /// </summary>
        /// <param name="useTravelTimes">Whether to use travel times or not.</param>
        public void SaveUseTravelTimes(bool useTravelTimes)
        {
            var routeOptimisationElement = GetRouteOptimisationElement();

            var useTravelTimesAttribute = routeOptimisationElement.Attribute(ActiveAttribute);
            if (useTravelTimesAttribute == null)
            {
                // The attribute is created on first save. Later saves overwrite it, so the element
                // never holds two Active attributes.
                useTravelTimesAttribute = new XAttribute(ActiveAttribute, useTravelTimes ? TrueValue : FalseValue);
                routeOptimisationElement.Add(useTravelTimesAttribute);
            }
            else
            {
                useTravelTimesAttribute.Value = useTravelTimes ? TrueValue : FalseValue;
            }

            // Every setter writes the whole document back at once. Changing several settings
            // therefore costs one database save per call.
            SaveConfiguration();
        }

        /// <summary>
        /// Gets where should daily routes of the user for the current configuration start.
        /// </summary>
        public LocationTypePoint GetStartDailyActivities()
        {
            // Customer is the fallback for a missing attribute and for any text other than Home or
            // Depot, including the explicit Customer value.
            var dailyPoint = LocationTypePoint.Customer;

            var routeOptimisationElement = GetRouteOptimisationElement();

            var startDailyRoutesAttributeValue = _xmlConfigurationRepository.GetAttributeValue(routeOptimisationElement.Attribute(StartDailyRoutesAttribute));
            // The string comparison is case-sensitive, so "home" falls back to Customer.
            if (startDailyRoutesAttributeValue == HomeValue)
            {
                dailyPoint = LocationTypePoint.Home;
            }
            else if (startDailyRoutesAttributeValue == DepotValue)
            {
                dailyPoint = LocationTypePoint.Depot;
            }

            return dailyPoint;
        }

        /// <summary>
        /// Sets where should daily routes of the user for the current configuration start.
        /// </summary>
        ///<param name="locationTypePoint">Value (enum) of where to start the daily routes.</param>
        public void SaveStartDailyActivities(LocationTypePoint locationTypePoint)
        {
            var routeOptimisationElement = GetRouteOptimisationElement();

            string locationTypePointResult;

            // Any enum value other than Home or Depot is stored as Customer, which matches the
            // fallback used when reading.
            switch (locationTypePoint)
            {
                case LocationTypePoint.Home:
                    locationTypePointResult = HomeValue;
                    break;

                case LocationTypePoint.Depot:
                    locationTypePointResult = DepotValue;
                    break;

                default:
                    locationTypePointResult = CustomerValue;
                    break;
            }

            var startDailyRoutesAttribute = routeOptimisationElement.Attribute(StartDailyRoutesAttribute);
            if (startDailyRoutesAttribute == null)
            {
                startDailyRoutesAttribute = new XAttribute(StartDailyRoutesAttribute, locationTypePointResult);
                routeOptimisationElement.Add(startDailyRoutesAttribute);
            }
            else
            {
                startDailyRoutesAttribute.Value = locationTypePointResult;
            }

            SaveConfiguration();
        }

        /// <summary>
        /// Gets where should daily routes of the user for the current configuration end.
        /// </summary>
        public LocationTypePoint GetEndDailyActivities()
        {
            // This mirrors GetStartDailyActivities: an absent or unrecognised value reads as
            // Customer.
            var dailyPoint = LocationTypePoint.Customer;

            var routeOptimisationElement = GetRouteOptimisationElement();

            var endDailyRoutesAttributeValue = _xmlConfigurationRepository.GetAttributeValue(routeOptimisationElement.Attribute(EndDailyRoutesAttribute));
            if (endDailyRoutesAttributeValue == HomeValue)
            {
                dailyPoint = LocationTypePoint.Home;
            }
            else if (endDailyRoutesAttributeValue == DepotValue)
            {
                dailyPoint = LocationTypePoint.Depot;
            }

            return dailyPoint;
        }

        /// <summary>
        /// Sets where should daily routes of the user for the current configuration end.
        /// </summary>
        ///<param name="locationTypePoint">Value (enum) of where to end the daily routes.</param>
        public void SaveEndDailyActivities(LocationTypePoint locationTypePoint)
        {
            var routeOptimisationElement = GetRouteOptimisationElement();

            string locationTypePointResult;

            // This mapping must stay in step with the values recognised in GetEndDailyActivities,
            // or a saved value would read back as Customer.
            switch (locationTypePoint)
            {
                case LocationTypePoint.Home:
                    locationTypePointResult = HomeValue;
                    break;

                case LocationTypePoint.Depot:
                    locationTypePointResult = DepotValue;
                    break;

                default:
                    locationTypePointResult = CustomerValue;
                    break;
            }

            var endDailyRoutesAttribute = routeOptimisationElement.Attribute(EndDailyRoutesAttribute);
            if (endDailyRoutesAttribute == null)
            {
                endDailyRoutesAttribute = new XAttribute(EndDailyRoutesAttribute, locationTypePointResult);
                routeOptimisationElement.Add(endDailyRoutesAttribute);
            }
            else
            {
                endDailyRoutesAttribute.Value = locationTypePointResult;
            }

            SaveConfiguration();
        }

        /// <summary>
        /// Gets the location of the home (coordinates and address).
        /// </summary>
        public Tuple<GeographicCoordinates, string> GetHome()
        {
            // Coordinates are returned only when both latitude and longitude parse. If either is
            // missing or malformed, coordinates are null, although the address may still be
            // returned.
            GeographicCoordinates geographicCoordinates = null;

            var homeLocationElement = GetLocationElement(HomeNode);

            var latitudeAttributeValue = _xmlConfigurationRepository.GetAttributeValue(homeLocationElement.Attribute(LatitudeAttribute));
            // The invariant culture matches the format written by SaveHome, so "45.5" parses the
            // same under any user locale.
            var latitudeIsSuccess = double.TryParse(latitudeAttributeValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var latitude);

            var longitudeAttributeValue = _xmlConfigurationRepository.GetAttributeValue(homeLocationElement.Attribute(LongitudeAttribute));
            var longitudeIsSuccess = double.TryParse(longitudeAttributeValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var longitude);

            var addressAttributeValue = _xmlConfigurationRepository.GetAttributeValue(homeLocationElement.Attribute(AddressAttribute));

            if (latitudeIsSuccess && longitudeIsSuccess)
            {
                geographicCoordinates = new GeographicCoordinates(latitude, longitude);
            }

            // The result is null only when there are neither coordinates nor an address. Otherwise
            // either item of the tuple may be null.
            return geographicCoordinates == null && addressAttributeValue == null
                ? null
                : new Tuple<GeographicCoordinates, string>(geographicCoordinates, addressAttributeValue);
        }

        /// <summary>
        /// Saves the location of the home (coordinates and address).
        /// </summary>
        public void SaveHome(GeographicCoordinates geographicCoordinates, string address)
        {
            var homeLocationElement = GetLocationElement(HomeNode);

            var latitudeAttribute = homeLocationElement.Attribute(LatitudeAttribute);
            var longitudeAttribute = homeLocationElement.Attribute(LongitudeAttribute);
            var addressAttribute = homeLocationElement.Attribute(AddressAttribute);

            // Null coordinates remove both latitude and longitude, so a later GetHome does not see
            // a stale pair.
            if (geographicCoordinates != null)
            {
                if (latitudeAttribute == null)
                {
                    // The invariant culture keeps the decimal point as ".", so 45.5 is stored as
                    // "45.5" rather than "45,5".
                    latitudeAttribute = new XAttribute(LatitudeAttribute, geographicCoordinates.Latitude.ToString(CultureInfo.InvariantCulture));
                    homeLocationElement.Add(latitudeAttribute);
                }
                else
                {
                    latitudeAttribute.Value = geographicCoordinates.Latitude.ToString(CultureInfo.InvariantCulture);
                }

                if (longitudeAttribute == null)
                {
                    longitudeAttribute = new XAttribute(LongitudeAttribute, geographicCoordinates.Longitude.ToString(CultureInfo.InvariantCulture));
                    homeLocationElement.Add(longitudeAttribute);
                }
                else
                {
                    longitudeAttribute.Value = geographicCoordinates.Longitude.ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                latitudeAttribute?.Remove();
                longitudeAttribute?.Remove();
            }

            // A null address removes the attribute. An empty string is stored as an empty
            // attribute and reads back as non-null.
            if (address != null)
            {
                if (addressAttribute == null)
                {
                    addressAttribute = new XAttribute(AddressAttribute, address);
                    homeLocationElement.Add(addressAttribute);
                }
                else
                {
                    addressAttribute.Value = address;
                }
            }
            else
            {
                addressAttribute?.Remove();
            }

            SaveConfiguration();
        }

        /// <summary>
        /// Gets the location of the depot (coordinates and address).
        /// </summary>
        public Tuple<GeographicCoordinates, string> GetDepot()
        {
            // This is the same logic as GetHome, applied to the Depot element. The two must change
            // together.
            GeographicCoordinates geographicCoordinates = null;

            var depotLocationElement = GetLocationElement(DepotNode);

            var latitudeAttributeValue = _xmlConfigurationRepository.GetAttributeValue(depotLocationElement.Attribute(LatitudeAttribute));
            var latitudeIsSuccess = double.TryParse(latitudeAttributeValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var latitude);

            var longitudeAttributeValue = _xmlConfigurationRepository.GetAttributeValue(depotLocationElement.Attribute(LongitudeAttribute));
            var longitudeIsSuccess = double.TryParse(longitudeAttributeValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var longitude);

            var addressAttributeValue = _xmlConfigurationRepository.GetAttributeValue(depotLocationElement.Attribute(AddressAttribute));

            if (latitudeIsSuccess && longitudeIsSuccess)
            {
                geographicCoordinates = new GeographicCoordinates(latitude, longitude);
            }

            return geographicCoordinates == null && addressAttributeValue == null
                ? null
                : new Tuple<GeographicCoordinates, string>(geographicCoordinates, addressAttributeValue);
        }

        /// <summary>
        /// Sets the location of the depot (coordinates and address).
        /// </summary>
        public void SaveDepot(GeographicCoordinates geographicCoordinates, string address)
        {
            // This is the same add, overwrite and remove rules as SaveHome, applied to the Depot
            // element.
            var depotLocationElement = GetLocationElement(DepotNode);

            var latitudeAttribute = depotLocationElement.Attribute(LatitudeAttribute);
            var longitudeAttribute = depotLocationElement.Attribute(LongitudeAttribute);
            var addressAttribute = depotLocationElement.Attribute(AddressAttribute);

            if (geographicCoordinates != null)
            {
                if (latitudeAttribute == null)
                {
                    latitudeAttribute = new XAttribute(LatitudeAttribute, geographicCoordinates.Latitude.ToString(CultureInfo.InvariantCulture));
                    depotLocationElement.Add(latitudeAttribute);
                }
                else
                {
                    latitudeAttribute.Value = geographicCoordinates.Latitude.ToString(CultureInfo.InvariantCulture);
                }

                if (longitudeAttribute == null)
                {
                    longitudeAttribute = new XAttribute(LongitudeAttribute, geographicCoordinates.Longitude.ToString(CultureInfo.InvariantCulture));
                    depotLocationElement.Add(longitudeAttribute);
                }
                else
                {
                    longitudeAttribute.Value = geographicCoordinates.Longitude.ToString(CultureInfo.InvariantCulture);
                }
            }
            else
            {
                latitudeAttribute?.Remove();
                longitudeAttribute?.Remove();
            }

            if (address != null)
            {
                if (addressAttribute == null)
                {
                    addressAttribute = new XAttribute(AddressAttribute, address);
                    depotLocationElement.Add(addressAttribute);
                }
                else
                {
                    addressAttribute.Value = address;
                }
            }
            else
            {
                addressAttribute?.Remove();
            }

            SaveConfiguration();
        }

        /// <summary>
        /// Gets the element for the route optimisation settings. If it doesn't exist, creates a new one.
        /// </summary>
        private XElement GetRouteOptimisationElement()
        {
            var activityPlanningElement = GetActivityPlanningElement();

            // Descendants searches all depths and takes the first match. A RouteOptimisation
            // element nested deeper would be used before a missing direct child is created.
            var routeOptimisationElement = activityPlanningElement.Descendants(RouteOptimisationNode).FirstOrDefault();
            if (routeOptimisationElement == null)
            {
                routeOptimisationElement = new XElement(RouteOptimisationNode);
                // A newly added element lives only in the in-memory document. It reaches the
                // database only when a setter calls SaveConfiguration, so getters never persist
                // it.
                activityPlanningElement.Add(routeOptimisationElement);
            }

            return routeOptimisationElement;
        }

        /// <summary>
        /// Gets the element for a location (already initialized). If it doesn't exist, creates a new one.
        /// </summary>
        /// <param name="name">Name of the element representing the location (e.g. Home or Depot).</param>
        private XElement GetLocationElement(string name)
        {
            var activityPlanningElement = GetActivityPlanningElement();

            var locationsElement = activityPlanningElement.Descendants(LocationsNode).FirstOrDefault();
            if (locationsElement == null)
            {
                locationsElement = new XElement(LocationsNode);
                activityPlanningElement.Add(locationsElement);
            }

            // Locations are looked up by element name, so Home and Depot each keep a single node
            // under Locations.
            var locationElement = locationsElement.Descendants(name).FirstOrDefault();
            if (locationElement == null)
            {
                locationElement = new XElement(name);
                locationsElement.Add(locationElement);
            }

            return locationElement;
        }

        /// <summary>
        /// Gets the Activity Planning XML element. If it doesn't exist, creates a new one.
        /// </summary>
        private XElement GetActivityPlanningElement()
        {
            // The document is reloaded here on every call, which replaces _configuration. Any
            // unsaved changes from an earlier call are discarded, so each setter must save before
            // returning.
            LoadConfiguration();

            var configurationElement = _configuration.Descendants(ConfigurationNode).FirstOrDefault();
            if (configurationElement == null)
            {
                configurationElement = new XElement(ConfigurationNode);
                _configuration.Add(configurationElement);
            }

            var activityPlanningElement = configurationElement.Descendants(ActivityPlanningNode).FirstOrDefault();
            if (activityPlanningElement == null)
            {
                activityPlanningElement = new XElement(ActivityPlanningNode);
                configurationElement.Add(activityPlanningElement);
            }

            return activityPlanningElement;
        }

        /// <summary>
        /// Loads the XML-formatted user Activity Planning configuration
        /// </summary>
        private void LoadConfiguration()
        {
            _xmlConfigurationRepository.InitConfigurationForUser(ActivityPlanningNameCfg, _user.UserInternalId, out _configuration);

            if (_configuration == null)
            {
                // When the user has no stored configuration, an empty document with only a
                // declaration is used, and the elements below are created on demand.
                _configuration = new XDocument(new XDeclaration(XmlVersion, XmlEncoding, null));
            }
        }

        /// <summary>
        /// Saves the XML-formatted configuration in the database
        /// </summary>
        private void SaveConfiguration()
        {
            // XDocument.ToString omits the declaration, so it is prepended explicitly to keep the
            // stored XML self-describing.
            var configurationForSaving = _configuration.Declaration + Environment.NewLine + _configuration;

            _xmlConfigurationRepository.SaveConfigurationForUser(ActivityPlanningNameCfg, _user, configurationForSaving);
        }

        #endregion Methods
    }
}
