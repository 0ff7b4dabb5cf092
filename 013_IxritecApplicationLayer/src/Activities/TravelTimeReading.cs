/*
 * Builds a route request from an optional start point, a list of activities or daily-plan entries,
 * and an optional end point. It posts the request as XML to the route optimizer service under the
 * base URL and returns the deserialized RouteResponse. The three internal entry points differ only
 * in which list they pass and whether optimization is requested, and all of them go through
 * GetRouteFromServiceAsync. That method returns null without sending anything when the network is
 * reported unavailable, and also returns null, after logging, when the service call throws.
 * Dispatching customer activities become appointments with an address and optional GPS position;
 * every other activity becomes a timed event.
 */
using Ixritec.ApplicationLayer.Core;
using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Logging;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure;
using DalleZo.RouteOptimizerService.Contract;
using Appointment = DalleZo.RouteOptimizerService.Contract.Appointment;
using Event = DalleZo.RouteOptimizerService.Contract.Event;
using GPSCoordinates = DalleZo.RouteOptimizerService.Contract.GPSCoordinates;

namespace Ixritec.ApplicationLayer.Activities
{
    internal class TravelTimeReading
    {
        /// <summary>
        /// Placeholders are the base URL, the "/CreateRoute" operation and the query string, giving
        /// {base}/WebConsole/Addons/RouteOptimizerService/RouteOptimizerService.svc/CreateRoute?optimizeRoute=DoNotOptimize
        /// when not optimizing.
        /// </summary>
        private const string RouteOptimizerServicePath = "{0}/WebConsole/Addons/RouteOptimizerService/RouteOptimizerService.svc{1}{2}";
        /// <summary>
        /// Fixed ids mark the start and end appointments in the request; customer appointments use
        /// ids taken from the activities.
        /// </summary>
        private const int StartPointAppointmentId = -1;
        private const int EndPointAppointmentId = -2;

        private readonly string _baseUrl;
        private readonly AppLogger _logger;

        internal TravelTimeReading(string baseUrl, AppLogger logger)
        {
            _baseUrl = baseUrl;
            _logger = logger;
        }

        #region Public methods

        /// <summary>
        /// Gets the calculated <see cref="RouteResponse"/> from the route optimizer web service.
        /// </summary>
        /// <returns>Valid RouteResponse or <i>null</i> when no network is available or the service call fails.</returns>
        internal async Task<RouteResponse> GetTravelTimesAsync(DateTime startTime,
            List<Activity> activities,
            GeographicCoordinates startPoint,
            GeographicCoordinates endPoint)
        {
            // Requests travel times only, with no reordering; the daily-plan list is passed as
            // null.
            return await GetRouteFromServiceAsync(startTime, activities, null, startPoint, endPoint,
                false);
        }

        internal async Task<RouteResponse> GetTravelTimesAsync(DateTime startTime,
            List<CustomerActivityDataForActivitiesDailyPlan> customersActivityDataForActivitiesDailyPlan,
            GeographicCoordinates startPoint,
            GeographicCoordinates endPoint)
        {
            // Same as the overload above, but fed from daily-plan entries, with the activity list
            // passed as null.
            return await GetRouteFromServiceAsync(startTime, null,
                customersActivityDataForActivitiesDailyPlan,
                startPoint, endPoint, false);
        }

        internal async System.Threading.Tasks.Task<RouteResponse> OptimizeAsync(DateTime startTime,
            List<Activity> activities,
            GeographicCoordinates startPoint,
            GeographicCoordinates endPoint)
        {
            // The only path that asks for optimization; the exact option is decided later from the
            // user's optimisation settings.
            return await GetRouteFromServiceAsync(startTime, activities, null, startPoint, endPoint, true);
        }

        #endregion

        #region Private methods

        private async Task<RouteResponse> GetRouteFromServiceAsync(DateTime startTime, List<Activity> activities,
            IEnumerable<CustomerActivityDataForActivitiesDailyPlan> customersActivityDataForActivitiesDailyPlan,
            GeographicCoordinates startPoint, GeographicCoordinates endPoint, bool optimize)
        {
            RouteResponse routeResponse = null;

            // check whether internet is available at all
            if (!NetworkConnectivityRepository.GetIsNetworkAvailable())
            {
                return routeResponse;
            }

            // Built outside the try block, so exceptions from loading activity types or customers
            // reach the caller instead of being logged.
            var optimizeRouteRequest = await GetOptimizeRouteRequest(startTime, activities, customersActivityDataForActivitiesDailyPlan, startPoint, endPoint);

            try
            {
                routeResponse = await GetRouteResponseAsync(optimizeRouteRequest, optimize);
            }
            catch (Exception exception)
            {
                // Any failure of the HTTP call, serialization, or a non-success status is logged
                // and swallowed, leaving the result null.
                await _logger.LogErrorAsync($"TravelTime reading : {exception}");
            }

            return routeResponse;
        }

        private async Task<RouteRequest> GetOptimizeRouteRequest(DateTime startTime, List<Activity> activities,
            IEnumerable<CustomerActivityDataForActivitiesDailyPlan> customersActivityDataForActivitiesDailyPlan,
            GeographicCoordinates startPoint, GeographicCoordinates endPoint)
        {
            var optimizeRouteRequest = new RouteRequest();
            var appointmentsToOptimize = new List<Appointment>();
            var eventsToOptimize = new List<Event>();

            // startPoint
            if (startPoint != null)
            {
                // A null start point adds no start appointment; an empty one adds an appointment
                // carrying only its id, with no coordinates.
                var startAppointment = new Appointment();
                startAppointment.AppointmentId = StartPointAppointmentId;
                if (!startPoint.IsEmpty)
                {
                    startAppointment.GPSCoordinates = new GPSCoordinates
                    {
                        Latitude = startPoint.Latitude,
                        Longitude = startPoint.Longitude
                    };
                }

                appointmentsToOptimize.Add(startAppointment);
            }

            // all activities to be optimized
            if (activities != null)
            {
                foreach (var activity in activities)
                {
                    var activityType = await activity.GetTypeAsync();
                    // Only customer-related activities whose type is known and has the Dispatching
                    // flag become appointments; all others, including those with a null type, are
                    // sent as events.
                    if(activity.RelatedEntity.Equals(RelatedEntity.Customer) && activityType != null && activityType.Flags.IsSet(ActivityTypeFlags.Dispatching))
                    {
                        // customer activity
                        var customerActivity = (CustomerActivity) activity;
                        var customer = await customerActivity.GetCustomerAsync();
                        var customerAppointment = new Appointment();
                        customerAppointment.Address = GetCustomerAddress(customer);
                        int customerActivityId;
                        // A UniqueIdentifier that is not an integer fails TryParse and leaves the
                        // id at 0.
                        int.TryParse(customerActivity.UniqueIdentifier, out customerActivityId);
                        customerAppointment.AppointmentId = customerActivityId;
                        // Convert.ToInt32 rounds half to even, so 30.5 minutes becomes 30 and 31.5
                        // becomes 32.
                        customerAppointment.Duration =
                            Convert.ToInt32(customerActivity.PlannedDuration.TotalMinutes);
                        customerAppointment.StartTime = customerActivity.Start;
                        customerAppointment.Type = null;
                        var customerPosition = customer.Position;
                        // Without a stored position the service has only the joined address text
                        // to locate the customer.
                        if (customerPosition != null)
                        {
                            customerAppointment.GPSCoordinates = new GPSCoordinates
                            {
                                Latitude = customerPosition.Latitude,
                                Longitude = customerPosition.Longitude
                            };
                        }

                        appointmentsToOptimize.Add(customerAppointment);
                    }
                    else
                    {
                        // not customer activity
                        var activityEvent = new Event();
                        // A null internal id becomes 0.
                        activityEvent.AppointmentId = activity.ActivityInternalId.GetValueOrDefault();
                        activityEvent.Duration = Convert.ToInt32(activity.PlannedDuration.TotalMinutes);
                        activityEvent.StartTime = activity.Start;
                        eventsToOptimize.Add(activityEvent);
                    }
                }
            }

            // all activities from dailyPlanModel to be optimized
            if (customersActivityDataForActivitiesDailyPlan != null)
            {
                foreach (var customerActivityDataForAId in customersActivityDataForActivitiesDailyPlan)
                {
                    // Entries without an identifier or start time are skipped entirely, sent
                    // neither as appointments nor as events.
                    if (customerActivityDataForAId.ActivityIdentificator != null && customerActivityDataForAId.Start.HasValue)
                    {
                        var activityType = customerActivityDataForAId.ActivityType;
                        // An entry without a customer, or with a missing or non-dispatching type,
                        // falls through to an event.
                        if (customerActivityDataForAId.Customer != null && activityType != null && activityType.Flags.IsSet(ActivityTypeFlags.Dispatching))
                        {
                            // customer activity with address
                            var customer = customerActivityDataForAId.Customer;
                            var customerAppointment = new Appointment();
                            customerAppointment.Address = GetCustomerAddress(customer);
                            customerAppointment.AppointmentId = customerActivityDataForAId.ActivityIdentificator.Value;
                            customerAppointment.Duration =
                                customerActivityDataForAId.DurationInMinutes;
                            customerAppointment.StartTime = customerActivityDataForAId.Start.Value;
                            customerAppointment.Type = null;
                            var customerPosition = customer.Position;
                            if (customerPosition != null)
                            {
                                customerAppointment.GPSCoordinates = new GPSCoordinates
                                {
                                    Latitude = customerPosition.Latitude,
                                    Longitude = customerPosition.Longitude
                                };
                            }

                            appointmentsToOptimize.Add(customerAppointment);
                        }
                        else
                        {
                            // not customer activity
                            var activityEvent = new Event();
                            activityEvent.AppointmentId = customerActivityDataForAId.ActivityIdentificator.Value;
                            activityEvent.Duration = Convert.ToInt32(customerActivityDataForAId.DurationInMinutes);
                            activityEvent.StartTime = customerActivityDataForAId.Start.Value;
                            eventsToOptimize.Add(activityEvent);
                        }
                    }
                }
            }

            // endPoint
            if (endPoint != null)
            {
                // The end appointment is added last, so appointments run start, activities,
                // daily-plan entries, end, in input order.
                var endAppointment = new Appointment();
                endAppointment.AppointmentId = EndPointAppointmentId;
                if (!endPoint.IsEmpty)
                {
                    endAppointment.GPSCoordinates = new GPSCoordinates
                    {
                        Latitude = endPoint.Latitude,
                        Longitude = endPoint.Longitude
                    };
                }
                appointmentsToOptimize.Add(endAppointment);
            }

            // Optimize route request
            optimizeRouteRequest.StartTime = startTime;
            // Appointments and events go in separate lists; events carry a start time and duration
            // but no address or position.
            optimizeRouteRequest.Appointments = appointmentsToOptimize;
            optimizeRouteRequest.Events = eventsToOptimize;
            return optimizeRouteRequest;
        }

        private async Task<RouteResponse> GetRouteResponseAsync(RouteRequest optimizeRouteRequest,
            bool optimize)
        {
            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
            var requestUrl = await GetRouteRequestUrlAsync(optimize);

            using (var messageBodyStream = new MemoryStream())
            {
                var httpDataSerializer = new NetworkDataSerializer();
                // The stream is rewound after serializing so the content is read from the
                // beginning; without the Seek the body would be sent empty.
                httpDataSerializer.Serialize(messageBodyStream, optimizeRouteRequest);
                messageBodyStream.Seek(0, SeekOrigin.Begin);
                var streamContent = new NetworkClientStreamContent(messageBodyStream)
                {
                    ContentType = "application/xml"
                };

                // The stored token's session id is sent as a header to authorise the call.
                var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();

                using (var httpClient = networkClientFactory.Create(null, null))
                {
                    httpClient.AddSessionIdToRequestHeader(token.SessionId.ToString());
                    httpClient.AddDefaultRequestHeader("Accept", "application/xml");
                    using (var response = await httpClient.PostAsync(requestUrl, streamContent))
                    {
                        // A success status is deserialized from XML. Any other status throws
                        // HttpRequestException with the status code and body, which
                        // GetRouteFromServiceAsync logs before returning null.
                        if (response.IsSuccessStatusCode)
                        {
                            using (var responseStream = await response.AsStreamForReadAsync())
                            {
                                return httpDataSerializer.Deserialize<RouteResponse>(responseStream);
                            }
                        }
                        else
                        {
                            var statusCode = response.StatusCode;
                            var content = await response.ReadAsStringAsync();
                            throw new HttpRequestException(
                                $"Status Code: {statusCode} Content: {content} Response: {response}");
                        }
                    }
                }
            }
        }

        private async Task<string> GetRouteRequestUrlAsync(bool optimize)
        {
            // Appends the option enum's name to the query, e.g.
            // "?optimizeRoute=OptimizeWithTravelTimes".
            return string.Format(RouteOptimizerServicePath, _baseUrl, "/CreateRoute", "?optimizeRoute=" + await GetOptimizeRouteOptionAsync(optimize));
        }

        private async System.Threading.Tasks.Task<OptimizeRouteOption> GetOptimizeRouteOptionAsync(bool optimize)
        {
            // The settings lookup happens only when optimizing; otherwise the option stays
            // DoNotOptimize.
            var optimizeType = OptimizeRouteOption.DoNotOptimize;
            if (optimize)
            {
                optimizeType = await new ActivitiesOptimisationSettings().GetUseTravelTimesAsync()
                    ? OptimizeRouteOption.OptimizeWithTravelTimes
                    : OptimizeRouteOption.OptimizeWithoutTravelTimes;
            }

            return optimizeType;
        }

        private string GetCustomerAddress(Customer customer)
        {
            // Joins Address1, City, Zip, State and Country with ", ", skipping null parts and
            // adding no leading separator while the text so far is null or empty. For example,
            // Address1 null, City "Town" and Zip "123" give "Town, 123", and all parts null give
            // null.
            var address = customer.Address1;
            if (customer.City != null)
            {
                address += !String.IsNullOrEmpty(address) ? ", " + customer.City : customer.City;
            }
            if (customer.Zip != null)
            {
                address += !String.IsNullOrEmpty(address) ? ", " + customer.Zip : customer.Zip;
            }
            if (customer.State != null)
            {
                address += !String.IsNullOrEmpty(address) ? ", " + customer.State : customer.State;
            }
            if (customer.Country != null)
            {
                address += !String.IsNullOrEmpty(address) ? ", " + customer.Country : customer.Country;
            }
            return address;
        }
        #endregion
    }
}
