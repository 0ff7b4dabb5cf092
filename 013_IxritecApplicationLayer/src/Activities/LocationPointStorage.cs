/*
 * Reads and writes per-day location data through a business-layer DailyPointCollection for the
 * current user: the starting and ending location types and the day's start time. Every access runs
 * inside CustomTaskScheduler.Schedule. Each operation first loads the collection if this instance
 * has not yet done so, so the first call pays the load cost. The application-level
 * LocationTypePoint is mapped to and from the business-layer enum case by case. SetStartDayAsync
 * also forwards the new start time to CalendarDateStorage.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.WorkingDay;
using BlActivities = Ixritec.BusinessLayer.Activities;

namespace Ixritec.ApplicationLayer.Activities
{
    internal class LocationPointStorage
    {
        /// <summary>
        /// Null until the first scheduled operation. It is then loaded once per instance, for the
        /// user current at that moment, and reused afterwards.
        /// </summary>
        private BlActivities.DailyPointCollection _dailyPointCollection;

        internal async Task SetLocationTypePointsAsync(DateTime date, LocationTypePoint? startingLocationTypePoint, LocationTypePoint? endingLocationTypePoint)
        {
            await CustomTaskScheduler.Schedule(() => {
                LoadDailyPointItemsIfNot();
                BlActivities.LocationTypePoint? spBlLocationTypePoint = null;
                BlActivities.LocationTypePoint? epBlLocationTypePoint = null;
                // A value outside Home, Depot and Customer leaves the mapped value null, the same
                // result as passing no value.
                if (startingLocationTypePoint != null && startingLocationTypePoint.HasValue)
                {
                   var ss = startingLocationTypePoint.Value;
                    switch (ss)
                    {
                        case LocationTypePoint.Home:
                            spBlLocationTypePoint = BlActivities.LocationTypePoint.Home;
                            break;
                        case LocationTypePoint.Depot:
                            spBlLocationTypePoint = BlActivities.LocationTypePoint.Depot;
                            break;
                        case LocationTypePoint.Customer:
                            spBlLocationTypePoint = BlActivities.LocationTypePoint.Customer;
                            break;
                    }
                }
                if (endingLocationTypePoint != null && endingLocationTypePoint.HasValue)
                {
                   var ee = endingLocationTypePoint.Value;
                    switch (ee)
                    {
                        case LocationTypePoint.Home:
                            epBlLocationTypePoint = BlActivities.LocationTypePoint.Home;
                            break;
                        case LocationTypePoint.Depot:
                            epBlLocationTypePoint = BlActivities.LocationTypePoint.Depot;
                            break;
                        case LocationTypePoint.Customer:
                            epBlLocationTypePoint = BlActivities.LocationTypePoint.Customer;
                            break;
                    }
                }
                // Passes null as the time argument; only SetStartDayAsync supplies a start time.
                _dailyPointCollection.SetDailyPoint(date, spBlLocationTypePoint, epBlLocationTypePoint, null);
            });
        }
    
        internal async Task<Tuple<LocationTypePoint?, LocationTypePoint?>> GetLocationTypePointsAsync(DateTime date)
        {
            Tuple<LocationTypePoint?, LocationTypePoint?> result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The scheduled lambda assigns the captured local, which is read only after the
                // await completes.
                result = GetLocationTypePoints(date);
            });
            return result;
        }
        internal async Task SetStartDayAsync(DateTime dateTime)
        {
            await CustomTaskScheduler.Schedule(() => {
                LoadDailyPointItemsIfNot();
                // Stores the time under the date part only. For 07:45 on some day, the key is that
                // day's midnight and the time is 07:45. Both location arguments are null.
                _dailyPointCollection.SetDailyPoint(dateTime.Date, null, null, dateTime.TimeOfDay);
            });
            // Runs after the scheduled write has finished and outside the scheduler.
            CalendarDateStorage.Instance.ChangeStartTime(dateTime, dateTime.TimeOfDay);
        }
        /// <summary>
        /// Returns null when no daily point exists for the date or the point has no start time. The
        /// date is passed as given, whereas SetStartDayAsync uses only the date part.
        /// </summary>
        internal async Task<TimeSpan?> GetStartDayAsync(DateTime date)
        {
            TimeSpan? result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                LoadDailyPointItemsIfNot();
                var dailyPoint = _dailyPointCollection.GetDailyPoint(date);
                if (dailyPoint != null)
                {
                    if (dailyPoint.StartTime.HasValue)
                    {
                        result = dailyPoint.StartTime.Value;
                    }
                }
            });
            return result;
        }
        /// <summary>
        /// Collects every point that has a start time, keyed by its date part; Dictionary.Add
        /// throws if two points fall on the same day.
        /// </summary>
        internal async Task<Dictionary<DateTime, TimeSpan>> GetAllStartDay()
        {
            var result = new Dictionary<DateTime, TimeSpan>();
            await CustomTaskScheduler.Schedule(() =>
            {
                LoadDailyPointItemsIfNot();
                foreach (var item in _dailyPointCollection)
                {
                    if (item.StartTime.HasValue)
                    {
                        result.Add(item.Date.Date, item.StartTime.Value);
                    }
                }
            });
            return result;
        }
        /// <summary>
        /// Called from the scheduled lambda of GetLocationTypePointsAsync. Returns null when no
        /// point exists for the date. Otherwise it returns a pair whose items are null where the
        /// business value is not Home, Depot or Customer.
        /// </summary>
        private Tuple<LocationTypePoint?, LocationTypePoint?> GetLocationTypePoints(DateTime date)
        {
            Tuple<LocationTypePoint?, LocationTypePoint?> result = null;
            LoadDailyPointItemsIfNot();
            Ixritec.BusinessLayer.Activities.DailyPoint dl = _dailyPointCollection.GetDailyPoint(date);
            if (dl != null)
            {
                LocationTypePoint? spBlLocationTypePoint = null;
                switch (dl.StartLocationTypePoint)
                {
                    case BlActivities.LocationTypePoint.Home:
                        spBlLocationTypePoint = LocationTypePoint.Home;
                        break;
                    case BlActivities.LocationTypePoint.Depot:
                        spBlLocationTypePoint = LocationTypePoint.Depot;
                        break;
                    case BlActivities.LocationTypePoint.Customer:
                        spBlLocationTypePoint = LocationTypePoint.Customer;
                        break;
                }
                LocationTypePoint? epBlLocationTypePoint = null;
                switch (dl.EndLocationTypePoint)
                {
                    case BlActivities.LocationTypePoint.Home:
                        epBlLocationTypePoint = LocationTypePoint.Home;
                        break;
                    case BlActivities.LocationTypePoint.Depot:
                        epBlLocationTypePoint = LocationTypePoint.Depot;
                        break;
                    case BlActivities.LocationTypePoint.Customer:
                        epBlLocationTypePoint = LocationTypePoint.Customer;
                        break;
                }
                result = new Tuple<LocationTypePoint?, LocationTypePoint?>(spBlLocationTypePoint, epBlLocationTypePoint);
            }
            return result;
        }

        /// <summary>
        /// Has no locking of its own; every call shown here is made inside a scheduled lambda.
        /// </summary>
        private void LoadDailyPointItemsIfNot()
        {
            if (_dailyPointCollection == null)
            {
                _dailyPointCollection =
                    new BlActivities.DailyPointCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                _dailyPointCollection.LoadItems();
            }
        }
    }
}
