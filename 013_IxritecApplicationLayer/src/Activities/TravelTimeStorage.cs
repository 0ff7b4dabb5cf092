using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Infrastructure;
using DalleZo.RouteOptimizerService.Contract;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Travel times read from the route optimizer service, kept in memory per day and per request
    /// (start time, activities in order, start and end point), so one day's calendar asks the
    /// service once. A failed reading is kept until ClearFailedTravelTimesCacheAsync.
    /// </summary>
    internal class TravelTimeStorage
    {
        #region Constants

        /// <summary>
        /// The id TravelTimeReading gives the end point in the request.
        /// </summary>
        private const int EndPointAppointmentId = -2;

        #endregion

        #region Globals

        private static readonly Dictionary<DateTime, Dictionary<string, RouteResponse>> Cache = new Dictionary<DateTime, Dictionary<string, RouteResponse>>();
        private static readonly SemaphoreSlim CacheLock = new SemaphoreSlim(1);

        private readonly TravelTimeReading _travelTimeReading;

        #endregion

        #region 'Constructors'

        internal TravelTimeStorage()
        {
            _travelTimeReading = new TravelTimeReading(ApplicationSessionContext.Instance.ServerBasePath, ApplicationSessionContext.Instance.Logger);
        }

        #endregion

        #region Methods

        internal static async Task ClearCacheAsync()
        {
            await CacheLock.WaitAsync();
            try
            {
                Cache.Clear();
            }
            finally
            {
                CacheLock.Release();
            }
        }

        internal static async Task ClearCacheAsync(DateTime day)
        {
            await CacheLock.WaitAsync();
            try
            {
                Cache.Remove(day.Date);
            }
            finally
            {
                CacheLock.Release();
            }
        }

        /// <summary>
        /// Drops the readings that failed as a whole or for any of their appointments, so they are
        /// read again.
        /// </summary>
        internal static async Task ClearFailedTravelTimesCacheAsync()
        {
            await CacheLock.WaitAsync();
            try
            {
                foreach (var dayCache in Cache.Values)
                {
                    foreach (var key in dayCache.Where(x => !x.Value.RouteWasCreateSuccessfully || x.Value.OptimizedRoutes.Any(r => !r.SuccessfullyProcessed)).Select(x => x.Key).ToList())
                    {
                        dayCache.Remove(key);
                    }
                }
            }
            finally
            {
                CacheLock.Release();
            }
        }

        /// <summary>
        /// Travel from the start point straight to the end point on a day without activities.
        /// </summary>
        internal async Task<TravelTimeData> GetTravelTimeDataAsync(DateTime day, GeographicCoordinates startPoint, GeographicCoordinates endPoint)
        {
            var routeResponse = await GetRouteResponseAsync(day, new List<Activity>(), startPoint, endPoint);
            return GetTravelTimeData(routeResponse, EndPointAppointmentId);
        }

        /// <summary>
        /// Travel to one appointment of the day's route: an activity internal id, or -2 for the end
        /// point. Null when there is no network.
        /// </summary>
        internal async Task<TravelTimeData> GetTravelTimeDataAsync(int activityInternalId, List<Activity> activities, GeographicCoordinates startPoint, GeographicCoordinates endPoint)
        {
            var startTime = activities.Count > 0 ? activities.Min(x => x.Start) : CurrentDateTime.Instance.Get();
            var routeResponse = await GetRouteResponseAsync(startTime, activities, startPoint, endPoint);
            return GetTravelTimeData(routeResponse, activityInternalId);
        }

        internal async Task<Dictionary<int, TravelTimeData>> GetTravelTimesDataAsync(DateTime startTime, List<Activity> activities, GeographicCoordinates startPoint, GeographicCoordinates endPoint)
        {
            var result = new Dictionary<int, TravelTimeData>();
            var routeResponse = await GetRouteResponseAsync(startTime, activities, startPoint, endPoint);
            if (routeResponse != null)
            {
                foreach (var route in routeResponse.OptimizedRoutes)
                {
                    result[route.AppointmentId] = GetTravelTimeData(route);
                }
            }

            return result;
        }

        /// <summary>
        /// Sets TravelTimeData of each planned item from one reading; these are not kept, because
        /// the items carry temporary ids.
        /// </summary>
        internal async Task SetTravelTimeToActivityForActivitiesDailyPlanAsync(GeographicCoordinates startPoint, GeographicCoordinates endPoint,
            List<CustomerActivityDataForActivitiesDailyPlan> customersActivityDataForActivitiesDailyPlan)
        {
            var first = customersActivityDataForActivitiesDailyPlan.FirstOrDefault(x => x.Start.HasValue);
            if (first == null || !NetworkConnectivityRepository.GetIsNetworkAvailable())
            {
                return;
            }

            var routeResponse = await _travelTimeReading.GetTravelTimesAsync(first.Start.Value, customersActivityDataForActivitiesDailyPlan, startPoint, endPoint)
                                ?? new RouteResponse { OptimizedRoutes = new List<Route>() };
            foreach (var item in customersActivityDataForActivitiesDailyPlan.Where(x => x.ActivityIdentificator.HasValue))
            {
                item.TravelTimeData = GetTravelTimeData(routeResponse, item.ActivityIdentificator.Value);
            }
        }

        /// <summary>
        /// Lets the service reorder the day's customer activities: each gets the start the service
        /// returns and keeps its duration, and the calendar items are built again in the new order.
        /// The items are null unless the result is Successfully or OptimizedActivitiesExceededDay.
        /// </summary>
        internal async Task<Tuple<OptimizationResultType, List<ICalendarItem>>> OptimizeAsync(DateTime date, DateTime startTime, List<Activity> activities,
            GeographicCoordinates startPoint, GeographicCoordinates endPoint, LocationTypePoint startLocationTypePoint, LocationTypePoint endLocationTypePoint,
            CalendarPresenter calendarPresenter)
        {
            if (!NetworkConnectivityRepository.GetIsNetworkAvailable())
            {
                return new Tuple<OptimizationResultType, List<ICalendarItem>>(OptimizationResultType.InternetNotAvailable, null);
            }

            var routeResponse = await _travelTimeReading.OptimizeAsync(startTime, activities, startPoint, endPoint);
            if (routeResponse == null || !routeResponse.RouteWasCreateSuccessfully)
            {
                return new Tuple<OptimizationResultType, List<ICalendarItem>>(OptimizationResultType.OptimizerServiceError, null);
            }

            foreach (var customerActivity in activities.OfType<CustomerActivity>())
            {
                var route = routeResponse.OptimizedRoutes.FirstOrDefault(x => x.AppointmentId.ToString() == customerActivity.UniqueIdentifier);
                if (route != null)
                {
                    var duration = customerActivity.End.Subtract(customerActivity.Start);
                    customerActivity.SetStart(route.StartTime);
                    customerActivity.SetEnd(route.StartTime.Add(duration));
                }
            }

            await ClearCacheAsync(date);
            var user = ApplicationSessionContext.Instance.CurrentUser;
            var calendarItems = await calendarPresenter.GetCalendarItemsAsync(user, activities,
                new Tuple<LocationTypePoint, LocationTypePoint>(startLocationTypePoint, endLocationTypePoint),
                startLocationTypePoint == LocationTypePoint.Current, date);

            var dayEnd = CalendarDateStorage.Instance.GetDayTime(user, date, date).Item2;
            var resultType = calendarItems.Any(x => x.End > dayEnd)
                ? OptimizationResultType.OptimizedActivitiesExceededDay
                : OptimizationResultType.Successfully;
            return new Tuple<OptimizationResultType, List<ICalendarItem>>(resultType, calendarItems);
        }

        private async Task<RouteResponse> GetRouteResponseAsync(DateTime startTime, List<Activity> activities, GeographicCoordinates startPoint, GeographicCoordinates endPoint)
        {
            var key = string.Join("|", new[] { startTime.ToString("yyyyMMddHHmm"), GetPointKey(startPoint), GetPointKey(endPoint) }
                .Concat(activities.Select(x => x.UniqueIdentifier + "@" + x.Start.ToString("yyyyMMddHHmm"))));

            await CacheLock.WaitAsync();
            try
            {
                if (Cache.TryGetValue(startTime.Date, out var dayCache) && dayCache.TryGetValue(key, out var cachedResponse))
                {
                    return cachedResponse;
                }
            }
            finally
            {
                CacheLock.Release();
            }

            // Without network nothing is read or kept, so the travel times show as not loaded.
            if (!NetworkConnectivityRepository.GetIsNetworkAvailable())
            {
                return null;
            }

            var routeResponse = await _travelTimeReading.GetTravelTimesAsync(startTime, activities, startPoint, endPoint)
                                ?? new RouteResponse { OptimizedRoutes = new List<Route>() };
            routeResponse.OptimizedRoutes = routeResponse.OptimizedRoutes ?? new List<Route>();

            await CacheLock.WaitAsync();
            try
            {
                if (!Cache.TryGetValue(startTime.Date, out var dayCache))
                {
                    dayCache = new Dictionary<string, RouteResponse>();
                    Cache.Add(startTime.Date, dayCache);
                }

                dayCache[key] = routeResponse;
            }
            finally
            {
                CacheLock.Release();
            }

            return routeResponse;
        }

        private static string GetPointKey(GeographicCoordinates point)
        {
            return point == null ? "none" : point.IsEmpty ? "empty" : point.Latitude + ";" + point.Longitude;
        }

        /// <summary>
        /// An appointment the service did not return counts as failed when the whole reading
        /// failed, and as not loaded otherwise.
        /// </summary>
        private static TravelTimeData GetTravelTimeData(RouteResponse routeResponse, int appointmentId)
        {
            if (routeResponse == null)
            {
                return null;
            }

            var route = routeResponse.OptimizedRoutes.FirstOrDefault(x => x.AppointmentId == appointmentId);
            if (route != null)
            {
                return GetTravelTimeData(route);
            }

            return routeResponse.RouteWasCreateSuccessfully ? null : new TravelTimeData(false, null, null);
        }

        /// <summary>
        /// The service gives the travel time in minutes (as the appointment durations it is sent)
        /// and the distance in metres.
        /// </summary>
        private static TravelTimeData GetTravelTimeData(Route route)
        {
            return new TravelTimeData(route.SuccessfullyProcessed,
                route.TravelTimeToActivity.HasValue ? TimeSpan.FromMinutes(route.TravelTimeToActivity.Value) : (TimeSpan?)null,
                route.DistanceToActivity);
        }

        #endregion
    }
}
