/*
 * Reads and saves the current user's activity-planning settings: whether travel times are used,
 * the start and end location types, and the home and depot locations. Optimisation counts as
 * available only when the global configuration returns a non-blank directions token. Every save
 * checks availability first and throws InvalidOperationException when it is missing. Of the
 * getters, only GetUseTravelTimesAsync checks it. Business-layer calls run inside
 * CustomTaskScheduler.Schedule as lambdas that write to a captured local, and values are converted
 * between application-layer and business-layer types. Each save awaits the scheduled store and
 * then clears the TravelTimeStorage cache.
 */
using System;
using System.Linq;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Settings of activities optimisation
    /// </summary>
    public class ActivitiesOptimisationSettings
    {
        /// <summary>
        /// Internal constructor, so instances can only be created inside this assembly.
        /// </summary>
        internal ActivitiesOptimisationSettings()
        {
        }

        #region Properties

        /// <summary>
        /// Whether activities optimisation is available
        /// </summary>
        /// <returns>If available returns true; otherwise returns false</returns>
        public async System.Threading.Tasks.Task<bool> GetIsOptimisationAvailableAsync()
        {
            bool result = false;
            // A new configuration object is created on every call, so the token is fetched again
            // on each check; the saves and GetUseTravelTimesAsync each trigger one fetch.
            Core.GlobalApplicationConfiguration config = new Core.GlobalApplicationConfiguration();
            var token = await config.GetDirectionsTokenFromConfigAsync();
            // A null, empty or whitespace-only token leaves the result false.
            if (!String.IsNullOrWhiteSpace(token))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Whether travel times for time constrained optimisation should be used
        /// </summary>
        public async System.Threading.Tasks.Task<bool> GetUseTravelTimesAsync()
        {
            // Stays false when optimisation is unavailable, and the stored setting is not read at
            // all; a stored true with a blank token still returns false.
            bool result = false;
            if (await GetIsOptimisationAvailableAsync())
            {
                // The lambda assigns the captured result, and Schedule is awaited before
                // returning, so the caller sees the value read by the scheduled work.
                await CustomTaskScheduler.Schedule(() => { result = GetUseTravelTimes(); });
            }
            return result;
        }

        /// <summary>
        /// Saves whether travel times for time constrained optimisation should be used
        /// </summary>
        public async System.Threading.Tasks.Task SaveUseTravelTimesAsync(bool useTravelTimes)
        {
            // The check runs before anything is scheduled, so no setting is written when it fails.
            if (!await GetIsOptimisationAvailableAsync())
            {
                throw new InvalidOperationException("Activities optimisation is not available");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.SaveUseTravelTimes(useTravelTimes);
            });

            // The cache is cleared only after the awaited save has finished, so the clear happens
            // after the new value is stored.
            await TravelTimeStorage.ClearCacheAsync();
        }

        /// <summary>
        /// Location of a start point (customer, home or depot) where route starts
        /// </summary>
        public async System.Threading.Tasks.Task<LocationTypePoint> GetStartDailyActivitiesAsync()
        {
            // This initial value is overwritten by the scheduled read. The private mapping itself
            // also falls back to Customer.
            LocationTypePoint result = LocationTypePoint.Customer;
            await CustomTaskScheduler.Schedule(() => { result = GetStartDailyActivities(); });
            return result;
        }

        /// <summary>
        /// Saves location of a start point (customer, home or depot) where route starts
        /// </summary>
        public async System.Threading.Tasks.Task SaveStartDailyActivitiesAsync(LocationTypePoint locationTypePoint)
        {
            if (!await GetIsOptimisationAvailableAsync())
            {
                throw new InvalidOperationException("Activities optimisation is not available");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                // Customer is kept for any value that no case below matches.
                BusinessLayer.Activities.LocationTypePoint locationTypePointBl = BusinessLayer.Activities.LocationTypePoint.Customer;

                switch (locationTypePoint)
                {
                    case (ApplicationLayer.Activities.LocationTypePoint.Customer):
                        locationTypePointBl = BusinessLayer.Activities.LocationTypePoint.Customer;
                        break;
                    case (ApplicationLayer.Activities.LocationTypePoint.Home):
                        locationTypePointBl = BusinessLayer.Activities.LocationTypePoint.Home;
                        break;
                    case (ApplicationLayer.Activities.LocationTypePoint.Depot):
                        locationTypePointBl = BusinessLayer.Activities.LocationTypePoint.Depot;
                        break;
                    // Current is rejected inside the scheduled work, before
                    // SaveStartDailyActivities is reached, so nothing is stored for it.
                    case (ApplicationLayer.Activities.LocationTypePoint.Current):
                        throw new ArgumentException("LocationTypePoint Current is not allowed");
                    // Values outside the declared members, such as an integer cast to the enum,
                    // fall through and are saved as Customer.
                    default:
                        break;
                }

                ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.SaveStartDailyActivities(locationTypePointBl);
            });

            await TravelTimeStorage.ClearCacheAsync();
        }

        /// <summary>
        /// Location of an end point (customer, home or depot) where route ends
        /// </summary>
        public async System.Threading.Tasks.Task<LocationTypePoint> GetEndDailyActivitiesAsync()
        {
            LocationTypePoint result = LocationTypePoint.Customer;
            await CustomTaskScheduler.Schedule(() => { result = GetEndDailyActivities(); });
            return result;
        }

        /// <summary>
        /// Saves location of an end point (customer, home or depot) where route ends
        /// </summary>
        public async System.Threading.Tasks.Task SaveEndDailyActivitiesAsync(LocationTypePoint locationTypePoint)
        {
            if (!await GetIsOptimisationAvailableAsync())
            {
                throw new InvalidOperationException("Activities optimisation is not available");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Activities.LocationTypePoint locationTypePointBl = BusinessLayer.Activities.LocationTypePoint.Customer;

                // Same mapping as the start point: Current throws before saving, and unmatched
                // values are saved as Customer.
                switch (locationTypePoint)
                {
                    case (ApplicationLayer.Activities.LocationTypePoint.Customer):
                        locationTypePointBl = BusinessLayer.Activities.LocationTypePoint.Customer;
                        break;
                    case (ApplicationLayer.Activities.LocationTypePoint.Home):
                        locationTypePointBl = BusinessLayer.Activities.LocationTypePoint.Home;
                        break;
                    case (ApplicationLayer.Activities.LocationTypePoint.Depot):
                        locationTypePointBl = BusinessLayer.Activities.LocationTypePoint.Depot;
                        break;
                    case (ApplicationLayer.Activities.LocationTypePoint.Current):
                        throw new ArgumentException("LocationTypePoint Current is not allowed");
                    default:
                        break;
                }

                ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.SaveEndDailyActivities(locationTypePointBl);
            });

            await TravelTimeStorage.ClearCacheAsync();
        }

        /// <summary>
        /// Location of home from which each planned route starts and ends
        /// </summary>
        public async System.Threading.Tasks.Task<LocationInfo> GetHomeAsync()
        {
            // Stays null when no home is stored.
            LocationInfo result = null;
            await CustomTaskScheduler.Schedule(() => { result = GetHome(); });
            return result;
        }

        /// <summary>
        /// Saves location of home from which each planned route starts and ends
        /// </summary>
        public async System.Threading.Tasks.Task SaveHomeAsync(LocationInfo locationInfo)
        {
            if (!await GetIsOptimisationAvailableAsync())
            {
                throw new InvalidOperationException("Activities optimisation is not available");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                // A non-null location is split into business-layer coordinates and an address. A
                // null location saves null for both, which stores an empty home.
                if (locationInfo != null)
                {
                    // Null coordinates are passed as null while the address is still saved, so an
                    // address-only home is allowed.
                    ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.SaveHome((locationInfo.GeographicCoordinates != null) ? locationInfo.GeographicCoordinates.GeographicCoordinatesBl : null,
                                                                                                                (locationInfo.Address));
                }
                else
                {
                    // The casts give the null arguments explicit types, which tells the compiler
                    // which SaveHome overload to call.
                    ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.SaveHome((BusinessLayer.Infrastructure.GeographicCoordinates)null,
                                                                                                                (string)null);
                }
            });

            await TravelTimeStorage.ClearCacheAsync();
        }

        /// <summary>
        /// Location of depot from which each daily planned route starts and ends
        /// </summary>
        public async System.Threading.Tasks.Task<LocationInfo> GetDepotAsync()
        {
            LocationInfo result = null;
            await CustomTaskScheduler.Schedule(() => { result = GetDepot(); });
            return result;
        }

        /// <summary>
        /// Saves location of depot from which each daily planned route starts and ends
        /// </summary>
        public async System.Threading.Tasks.Task SaveDepotAsync(LocationInfo locationInfo)
        {
            if (!await GetIsOptimisationAvailableAsync())
            {
                throw new InvalidOperationException("Activities optimisation is not available");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                if (locationInfo != null)
                {
                    // Same handling as SaveHomeAsync: coordinates are unwrapped when present, and
                    // a null location saves null coordinates and a null address.
                    ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.SaveDepot((locationInfo.GeographicCoordinates != null) ? locationInfo.GeographicCoordinates.GeographicCoordinatesBl : null,
                                                                                                                    (locationInfo.Address));
                }
                else
                {
                    ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.SaveDepot((BusinessLayer.Infrastructure.GeographicCoordinates)null,
                                                                                                                    (string)null);
                }
            });

            await TravelTimeStorage.ClearCacheAsync();
        }

        #endregion


        #region Private methods

        /// <summary>
        /// No availability check here; GetUseTravelTimesAsync checks before calling it.
        /// </summary>
        private bool GetUseTravelTimes()
        {
            return ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.GetUseTravelTimes();
        }

        /// <summary>
        /// Converts the business-layer value to the application-layer enum. Any stored value other
        /// than Customer, Home or Depot is returned as Customer, so Current is never returned.
        /// </summary>
        private LocationTypePoint GetStartDailyActivities()
        {
            LocationTypePoint result = LocationTypePoint.Customer;

            var locationTypePointBl = ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.GetStartDailyActivities();
            switch (locationTypePointBl)
            {
                case (BusinessLayer.Activities.LocationTypePoint.Customer):
                    result = LocationTypePoint.Customer;
                    break;
                case (BusinessLayer.Activities.LocationTypePoint.Home):
                    result = LocationTypePoint.Home;
                    break;
                case (BusinessLayer.Activities.LocationTypePoint.Depot):
                    result = LocationTypePoint.Depot;
                    break;
                default:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Mirrors GetStartDailyActivities for the end point, with the same fallback to Customer.
        /// </summary>
        private LocationTypePoint GetEndDailyActivities()
        {
            LocationTypePoint result = LocationTypePoint.Customer;

            var locationTypePointBl = ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.GetEndDailyActivities();
            switch (locationTypePointBl)
            {
                case (BusinessLayer.Activities.LocationTypePoint.Customer):
                    result = LocationTypePoint.Customer;
                    break;
                case (BusinessLayer.Activities.LocationTypePoint.Home):
                    result = LocationTypePoint.Home;
                    break;
                case (BusinessLayer.Activities.LocationTypePoint.Depot):
                    result = LocationTypePoint.Depot;
                    break;
                default:
                    break;
            }

            return result;
        }

        private LocationInfo GetHome()
        {
            LocationInfo locationInfo = null;
            // The returned pair holds coordinates in Item1 and the address in Item2. A null pair
            // means no home is stored.
            var locationHome = ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.GetHome();

            if (locationHome != null)
            {
                // The cast to object makes this a plain reference null test that ignores any ==
                // overload on the coordinates type. Present coordinates are wrapped in the
                // application-layer type, and the address is passed through unchanged.
                locationInfo = new LocationInfo(((object)locationHome.Item1 != null) ? new GeographicCoordinates(locationHome.Item1) : null, locationHome.Item2);
            }

            return locationInfo;
        }

        private LocationInfo GetDepot()
        {
            LocationInfo locationInfo = null;
            // Same pair layout as the home: Item1 is the coordinates and Item2 the address. A null
            // pair returns a null LocationInfo.
            var locationDepot = ApplicationSessionContext.Instance.CurrentUser.BlUser.ActivityPlanningConfiguration.GetDepot();

            if (locationDepot != null)
            {
                // A depot with an address but no coordinates yields a LocationInfo with null
                // coordinates.
                locationInfo = new LocationInfo(((object)locationDepot.Item1 != null) ? new GeographicCoordinates(locationDepot.Item1) : null, locationDepot.Item2);
            }

            return locationInfo;
        }

        #endregion
    }
}
