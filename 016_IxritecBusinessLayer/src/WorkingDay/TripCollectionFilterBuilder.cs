/*
 * Adds SQL conditions to a trip query: by user, by start date compared in local time, or for trips
 * started but not yet ended.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.WorkingDay
{
    public class TripCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        private const string OnlyUserStatement = @"
         and Trip.USR_ID = @onlyUserId";
        private const string OnlyTripsFromDateStatement = @"
         and (date(Trip.TRIP_Start,'localtime') >= date(@dateStart,'localtime'))";
        /// <summary>
        /// A running trip has a start and no end, the same rule Trip.UpdateStatus uses for Running.
        /// </summary>
        private const string OnlyActualRunningTripStatement = @"
         and (Trip.TRIP_Start is not null and Trip.TRIP_End is null)";

        public void FilterTripsForUser(User user)
        {
            AddFilter(new Filter(OnlyUserStatement, new DbIntParameter("onlyUserId", user.UserInternalId)));
        }

        /// <summary>
        /// A null start becomes DateTime.MinValue, so the filter keeps every trip that has a start.
        /// Trips with a null start drop out because their date comparison yields null.
        /// </summary>
        public void FilterTripsFromDate(DateTime? start)
        {
            if (start == null)
            {
                start = DateTime.MinValue;
            }
            AddFilter(new Filter(OnlyTripsFromDateStatement, new DbDateTimeParameter("dateStart", start)));
        }

        public void FilterActualRunningTrip()
        {
            AddFilter(new Filter(OnlyActualRunningTripStatement));
        }
    }
}
