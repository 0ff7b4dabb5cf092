/*
 * Contract for reading an external calendar. GetCalendarsAsync lists the calendar sources, and
 * GetActivitiesAsync returns the ExternalCalendarActivity items between start and end for the
 * sources passed in.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar
{
    internal interface IExternalCalendarManager
    {
        #region Public methods

        Task<List<ExternalCalendarActivity>> GetActivitiesAsync(DateTime start, DateTime end, IEnumerable<ActivityExternalCalendarSource> calendars);

        Task<CollectionPresenter<ActivityExternalCalendarSource>> GetCalendarsAsync();

        #endregion
    }
}
