/*
 * Keeps the start times and trip mode that decide where a calendar day begins and ends, shared
 * through one lazily created instance. InitAsync loads a default day start time, per-date start
 * times and the current user's trip mode, and it must run before any lookup because the per-date
 * dictionary stays null until then. GetCalendarDate and GetDayTime turn timestamps into day
 * boundaries, reading start times through GetStartDay. GetStartDay prefers the single temporary
 * value, then a stored per-date value for the current user, then the default. The Change and
 * Remove methods only update these cached fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;

namespace Ixritec.ApplicationLayer.Activities
{
    internal class CalendarDateStorage
    {
        /// <summary>
        /// Created on the first read of Instance and then returned on every later read.
        /// </summary>
        private static CalendarDateStorage _instance;
        private TimeSpan _dayStartTime;
        /// <summary>
        /// Keys are dates with the time part cleared, so ChangeStartTime and GetOriginalStartDay
        /// both look up by date.Date.
        /// </summary>
        private Dictionary<DateTime, TimeSpan> _listStartTime;
        private TripMode _tripMode;
        /// <summary>
        /// Holds at most one date and time pair, and ChangeTemporarilyStartTime replaces any
        /// earlier one.
        /// </summary>
        private Tuple<DateTime, TimeSpan> _temporarilyStartTime;

        internal static CalendarDateStorage Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CalendarDateStorage();
                }
                return _instance;
            }
        }

        internal async Task InitAsync()
        {
            ActivitiesPresenter activitiesPesenter = new ActivitiesPresenter();
            LocationPointStorage locationPointStorage = new LocationPointStorage();
            // Cleared on every reload so a temporary start time set before InitAsync doesn't carry
            // over.
            _temporarilyStartTime = null;
            _dayStartTime = await activitiesPesenter.GetDayStartTimeAsync();
            _listStartTime = await locationPointStorage.GetAllStartDay();
            _tripMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetTripModeAsync();
        }

        internal void ChangeDayStartTime(TimeSpan dayStartTime)
        {
            _dayStartTime = dayStartTime;
        }

        internal void ChangeStartTime(DateTime date, TimeSpan time)
        {
            if (_listStartTime.ContainsKey(date.Date))
            {
                _listStartTime[date.Date] = time;
            }
            else
            {
                _listStartTime.Add(date.Date, time);
            }
        }

        internal void ChangeTripMode(TripMode tripMode)
        {
            _tripMode = tripMode;
        }

        internal DateTime GetCalendarDate(User user, DateTime start)
        {
            DateTime res = start.Date;
            // Example in a mode that considers start times, with 04:00 as the start time: start 3
            // Mar 02:00 gives a day start of 3 Mar 04:00, which is later than start, so the result
            // is 2 Mar. In midnight-based modes the day start is start.Date, so the result is
            // start.Date.
            return GetDayTime(user, res, res).Item1 <= start ? res : res.AddDays(-1);
        }

        internal Tuple<DateTime, DateTime> GetDayTime(User user, DateTime startDate, DateTime endDate)
        {
            // An endDate of DateTime.MaxValue means an open end, and it is returned unchanged
            // rather than passed through AddDays.
            switch (_tripMode)
            {
                case TripMode.SingleDay:
                case TripMode.MultidayStartDayTimeNotConsidered:
                case TripMode.SingleDayOneTripPerDay:
                    return new Tuple<DateTime, DateTime>(
                        startDate.Date,
                        !endDate.Equals(DateTime.MaxValue)
                            ? endDate.Date.AddDays(1).AddMilliseconds(-1)
                            : DateTime.MaxValue);
                case TripMode.OvernightStartDayTimeConsidered:
                case TripMode.MultidayStartDayTimeConsidered:
                    var startMin = GetStartDay(user, startDate.Date);
                    // The end comes from the start time of the day after endDate, because a day
                    // lasts until the next one begins. For example, endDate 5 Mar with 6 Mar
                    // starting at 04:00 ends at 6 Mar 03:59:59.999.
                    var endMin = !endDate.Equals(DateTime.MaxValue) ? GetStartDay(user, endDate.Date.AddDays(1)) : new TimeSpan(23, 59, 59);
                    return new Tuple<DateTime, DateTime>(
                        startDate.Date.Add(startMin),
                        !endDate.Equals(DateTime.MaxValue)
                            ? endDate.Date.AddDays(1).Add(endMin).AddMilliseconds(-1)
                            : DateTime.MaxValue);
                default:
                    return new Tuple<DateTime, DateTime>(
                        startDate.Date,
                        !endDate.Equals(DateTime.MaxValue)
                            ? endDate.Date.AddDays(1)
                            : DateTime.MaxValue);
            }
        }

        internal TimeSpan GetStartDay(User user, DateTime date)
        {
            // A temporary start time for the same date takes precedence over both the stored value
            // and the default.
            return GetTemporarilyStartTime(date) ?? GetOriginalStartDay(user, date);
        }

        internal void ChangeTemporarilyStartTime(DateTime date, TimeSpan time)
        {
            _temporarilyStartTime = new Tuple<DateTime, TimeSpan>(date.Date, time);
        }

        internal void RemoveTemporarilyStartTime()
        {
            _temporarilyStartTime = null;
        }

        private TimeSpan GetOriginalStartDay(User user, DateTime date)
        {
            // Stored per-date start times apply only when user equals the session's current user.
            // A null user or any other user gets the default.
            if (user != null && user.Equals(ApplicationSessionContext.Instance.CurrentUser) && _listStartTime.ContainsKey(date.Date))
            {
                return _listStartTime[date.Date];
            }
            return _dayStartTime;
        }

        private TimeSpan? GetTemporarilyStartTime(DateTime date)
        {
            if (_temporarilyStartTime != null && _temporarilyStartTime.Item1.Date == date.Date)
            {
                return _temporarilyStartTime.Item2;
            }
            return null;
        }
    }
}
