/*
 * Stores one start/end record per user and calendar day in DailyStartEndPoint, inserting it the
 * first time and overwriting it afterwards. Save first probes for an existing row with
 * CheckExistDailyPoint and then calls Insert or Update. Both write the same three values: the day
 * start in minutes and the two location points converted to database strings. All three statements
 * compare by date(), so the time part of the point's Date is ignored and one row per day results.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities.Repository
{
   internal class DailyPointRepository
   {
      /// <summary>
      /// The user fixed at construction. Every statement filters or writes by this user's id, so
      /// the repository only reads and writes that user's rows.
      /// </summary>
      private readonly User _user;
      private readonly LocationTypePointToDbValueConverter _locationTypePointToDbValueConverter;

      private const string CheckExistDailyPoint = @"
         select 1
           from DailyStartEndPoint
          where date(DailyStartEndPoint.DSEP_Date) = date(@pointDate)
            and DailyStartEndPoint.USR_ID = @userId";

      private const string InsertDailyPoint = @"
         insert into DailyStartEndPoint (
            DSEP_Date,
            USR_ID, 
            DSEP_DayStartInMinutes,
            DSEP_StartPoint,
            DSEP_EndPoint)
         values (
            date(@pointDate),
            @userId,
            @dayStart,
            @startPoint,
            @endPoint)";

      private const string UpdateDailyPoint = @"
         update DailyStartEndPoint
            set DSEP_StartPoint = @startPoint,
                DSEP_EndPoint = @endPoint,
                DSEP_DayStartInMinutes = @dayStart
          where date(DSEP_Date) = date(@pointDate)
            and USR_ID = @userId";

      internal DailyPointRepository(User user)
      {
         _user = user;
         _locationTypePointToDbValueConverter = new LocationTypePointToDbValueConverter();
      }

      /// <summary>
      /// Calling Save twice for the same day leaves one row holding the second call's values,
      /// because the second call finds the row and updates it.
      /// </summary>
      internal void Save(DailyPoint dailyPoint)
      {
         using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
            CheckExistDailyPoint, true,
            new DbDateParameter("pointDate", dailyPoint.Date),
            new DbIntParameter("userId", _user.UserInternalId)))
         {
            if (dataReaderRow == null)
            {
               Insert(dailyPoint);
            }
            else
            {
               Update(dailyPoint);
            }
         }
      }
    
      private void Insert(DailyPoint dailyPoint)
      {
         // StartTime is cast to whole minutes with truncation, so 08:30:45 stores 510. A missing
         // StartTime or location point is written as NULL rather than a default.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertDailyPoint, true,
            new DbDateParameter("pointDate", dailyPoint.Date),
            new DbIntParameter("userId", _user.UserInternalId),
            new DbIntParameter("dayStart", dailyPoint.StartTime == null ? (int?)null : (int)dailyPoint.StartTime.Value.TotalMinutes),
            new DbStringParameter("startPoint", dailyPoint.StartLocationTypePoint != null ? _locationTypePointToDbValueConverter.Convert(dailyPoint.StartLocationTypePoint.Value) : null, true),
            new DbStringParameter("endPoint", dailyPoint.EndLocationTypePoint != null ? _locationTypePointToDbValueConverter.Convert(dailyPoint.EndLocationTypePoint.Value) : null, true));
      }

      private void Update(DailyPoint dailyPoint)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            UpdateDailyPoint, true,
            new DbStringParameter("startPoint", dailyPoint.StartLocationTypePoint != null ? _locationTypePointToDbValueConverter.Convert(dailyPoint.StartLocationTypePoint.Value) : null, true),
            new DbStringParameter("endPoint", dailyPoint.EndLocationTypePoint != null ? _locationTypePointToDbValueConverter.Convert(dailyPoint.EndLocationTypePoint.Value) : null, true),
            new DbIntParameter("dayStart", dailyPoint.StartTime == null ? (int?)null : (int)dailyPoint.StartTime.Value.TotalMinutes),
            new DbDateParameter("pointDate", dailyPoint.Date),
            new DbIntParameter("userId", _user.UserInternalId));
      }
   }
}
