// Stand-in for the device's calendars (Android calendar provider): this host has none to offer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Android.Android
{
    internal class AndroidExternalCalendarManager : IExternalCalendarManager
    {
        public Task<List<ExternalCalendarActivity>> GetActivitiesAsync(DateTime start, DateTime end, IEnumerable<ActivityExternalCalendarSource> calendars)
        {
            return Task.FromResult(new List<ExternalCalendarActivity>());
        }

        public Task<CollectionPresenter<ActivityExternalCalendarSource>> GetCalendarsAsync()
        {
            return Task.FromResult(new CollectionPresenter<ActivityExternalCalendarSource>(new List<ActivityExternalCalendarSource>()));
        }
    }
}
