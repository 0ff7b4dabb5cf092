/*
 * Holds one user's start point, end point and day start time for one date, either loaded from
 * DailyStartEndPoint or built from given values. Stored point names are mapped to
 * LocationTypePoint values through the converter, and the start time is stored as whole minutes.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
    public class DailyPoint
    {
        /// <summary>
        /// Columns may be null; the date filter compares only the day part on both sides.
        /// </summary>
        private const string DailyPointStatement = @"
         select DailyStartEndPoint.DSEP_StartPoint as StartPoint,
                DailyStartEndPoint.DSEP_EndPoint as EndPoint,
                DailyStartEndPoint.DSEP_DayStartInMinutes as DayStartInMinutes
           from DailyStartEndPoint
          where  date(DailyStartEndPoint.DSEP_Date) = date(@dailyPointDate)
            and DailyStartEndPoint.USR_ID = @userId";

        private readonly LocationTypePointToDbValueConverter _locationTypePointToDbValueConverter;

        /// <summary>
        /// Loads the stored record of the user for the given date.
        /// </summary>
        internal DailyPoint(DateTime date, User user)
        {
            _locationTypePointToDbValueConverter = new LocationTypePointToDbValueConverter();
            Date = date;
            // Only the date part is compared in the query, so any time of day on that date loads
            // the same record of the user. If no row exists, RecordNotFoundException is thrown.
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(DailyPointStatement, true, new DbDateParameter("dailyPointDate", date.Date), new DbIntParameter("userId", user.UserInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// Builds an unsaved point from given values; nulls are kept as given.
        /// </summary>
        internal DailyPoint(DateTime date, LocationTypePoint? startLocationTypePoint, LocationTypePoint? endLocationTypePoint, TimeSpan? startTime)
        {
            _locationTypePointToDbValueConverter = new LocationTypePointToDbValueConverter();
            Date = date;
            StartLocationTypePoint = startLocationTypePoint;
            EndLocationTypePoint = endLocationTypePoint;
            StartTime = startTime;
        }

        public DateTime Date { get; }

        public LocationTypePoint? StartLocationTypePoint { get; internal set; }

        public LocationTypePoint? EndLocationTypePoint { get; internal set; }

        public TimeSpan? StartTime { get; internal set; }

        /// <summary>
        /// A null point column leaves its property null; a non-null name that matches no
        /// LocationTypePoint makes the converter throw InvalidOperationException from First.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            var startLocationTypePoint = dataReaderRow.GetStringValue("StartPoint", true);
            StartLocationTypePoint = startLocationTypePoint == null
                ? (LocationTypePoint?)null
                : _locationTypePointToDbValueConverter.Convert(startLocationTypePoint);

            var endLocationTypePoint = dataReaderRow.GetStringValue("EndPoint", true);
            EndLocationTypePoint = endLocationTypePoint == null
                ? (LocationTypePoint?)null
                : _locationTypePointToDbValueConverter.Convert(endLocationTypePoint);

            // Minutes from midnight become a TimeSpan, for example 450 gives 7:30; a null column
            // leaves StartTime null.
            var dayStartInMinutes = dataReaderRow.GetIntValue("DayStartInMinutes");
            StartTime = dayStartInMinutes != null
                ? (TimeSpan?)new TimeSpan(00, dayStartInMinutes.Value, 00)
                : null;
        }
    }
}
