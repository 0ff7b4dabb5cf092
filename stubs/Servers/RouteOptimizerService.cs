// Stand-in for the route optimizer (WebConsole/Addons/RouteOptimizerService/RouteOptimizerService.svc/CreateRoute): straight-line distances at a fixed speed, nearest-neighbour order; speed from data/routeoptimizer/settings.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalleZo.RouteOptimizerService.Contract;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class RouteOptimizerService
    {
        private const string BasePath = "/WebConsole/Addons/RouteOptimizerService/RouteOptimizerService.svc";
        private const int StartPointAppointmentId = -1;
        private const int EndPointAppointmentId = -2;
        private const double EarthRadiusInMetres = 6371000;

        public class Settings
        {
            /// <summary>
            /// Travel speed along the straight line between two points.
            /// </summary>
            public double SpeedInKilometresPerHour { get; set; } = 40;
        }

        private readonly string _settingsPath;

        public RouteOptimizerService(string dataFolder)
        {
            _settingsPath = Path.Combine(dataFolder, "routeoptimizer", "settings.json");
        }

        public void Map(WebApplication app)
        {
            app.MapPost(BasePath + Definitions.CreateRouteUri, CreateRouteAsync);
        }

        /// <summary>
        /// RouteRequest → RouteResponse. The start point (-1) stays first and the end point (-2)
        /// last; with optimizeRoute=DoNotOptimize the visits keep their order and start times,
        /// otherwise they are ordered nearest first (visits without GPS last) and planned one after
        /// the other from the request's start time, moved past the fixed events they would overlap;
        /// OptimizeWithoutTravelTimes plans them without the travel between them. A point is reached
        /// from the last point with GPS before it (minutes, metres); with none before it, only the
        /// route's first point has a known (zero) travel, the others are not processed.
        /// </summary>
        private async Task CreateRouteAsync(HttpContext context)
        {
            OptimizeRouteOption option;
            if (!Enum.TryParse(context.Request.Query["optimizeRoute"].ToString(), out option))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            var request = Http.Deserialize<RouteRequest>(await Http.ReadBodyAsync(context));
            Settings settings;
            lock (DataFiles.Lock)
            {
                settings = DataFiles.Read<Settings>(_settingsPath);
            }
            var appointments = (request.Appointments ?? Enumerable.Empty<Appointment>()).ToList();
            var start = appointments.FirstOrDefault(x => x.AppointmentId == StartPointAppointmentId);
            var end = appointments.FirstOrDefault(x => x.AppointmentId == EndPointAppointmentId);
            var visits = appointments.Where(x => x != start && x != end).ToList();
            if (option != OptimizeRouteOption.DoNotOptimize)
            {
                visits = OrderNearestFirst(start, visits);
            }
            var order = new List<Appointment>();
            if (start != null)
            {
                order.Add(start);
            }
            order.AddRange(visits);
            if (end != null)
            {
                order.Add(end);
            }

            var events = (request.Events ?? Enumerable.Empty<Event>()).OrderBy(x => x.StartTime).ToList();
            var routes = new List<Route>();
            GPSCoordinates lastPosition = null;
            var time = request.StartTime;
            foreach (var appointment in order)
            {
                int? distance = null;
                int? travelTime = null;
                if (appointment.GPSCoordinates != null && (lastPosition != null || routes.Count == 0))
                {
                    distance = lastPosition == null ? 0 : (int)Math.Round(GetDistance(lastPosition, appointment.GPSCoordinates));
                    travelTime = (int)Math.Ceiling(distance.Value / (settings.SpeedInKilometresPerHour * 1000 / 60));
                }
                var startTime = appointment.StartTime;
                if (option != OptimizeRouteOption.DoNotOptimize || appointment == start || appointment == end)
                {
                    startTime = time.AddMinutes(option == OptimizeRouteOption.OptimizeWithoutTravelTimes ? 0 : travelTime.GetValueOrDefault());
                    foreach (var fixedEvent in events)
                    {
                        if (startTime < fixedEvent.StartTime.AddMinutes(fixedEvent.Duration) && fixedEvent.StartTime < startTime.AddMinutes(appointment.Duration))
                        {
                            startTime = fixedEvent.StartTime.AddMinutes(fixedEvent.Duration);
                        }
                    }
                }
                time = startTime.AddMinutes(appointment.Duration);
                routes.Add(new Route
                {
                    AppointmentId = appointment.AppointmentId,
                    StartTime = startTime,
                    TravelTimeToActivity = travelTime,
                    DistanceToActivity = distance,
                    Polylines = new List<string>(),
                    SuccessfullyProcessed = distance != null
                });
                lastPosition = appointment.GPSCoordinates ?? lastPosition;
            }
            await Http.WriteAsync(context, new RouteResponse { OptimizedRoutes = routes, RouteWasCreateSuccessfully = true });
        }

        /// <summary>
        /// Nearest neighbour from the start point (or the first visit with GPS).
        /// </summary>
        private static List<Appointment> OrderNearestFirst(Appointment start, List<Appointment> visits)
        {
            var left = visits.Where(x => x.GPSCoordinates != null).ToList();
            var result = new List<Appointment>();
            var position = start?.GPSCoordinates ?? left.FirstOrDefault()?.GPSCoordinates;
            while (left.Count > 0)
            {
                var next = left.OrderBy(x => GetDistance(position, x.GPSCoordinates)).First();
                left.Remove(next);
                result.Add(next);
                position = next.GPSCoordinates;
            }
            result.AddRange(visits.Where(x => x.GPSCoordinates == null));
            return result;
        }

        /// <summary>
        /// Great-circle distance in metres.
        /// </summary>
        private static double GetDistance(GPSCoordinates from, GPSCoordinates to)
        {
            var lat1 = from.Latitude * Math.PI / 180;
            var lat2 = to.Latitude * Math.PI / 180;
            var dLat = lat2 - lat1;
            var dLon = (to.Longitude - from.Longitude) * Math.PI / 180;
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusInMetres * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }
    }
}
