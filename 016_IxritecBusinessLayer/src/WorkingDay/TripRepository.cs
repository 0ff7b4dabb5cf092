/*
 * Stores trips and writes the operation logs that mark the start and end of a day. StartTrip and
 * EndTrip each run inside one database transaction. In both, SaveTrip either inserts the trip with
 * a newly generated id or updates it when it already has one, and the matching DayBegin or DayEnd
 * log follows. The remaining methods are scalar queries over trips and cash register items.
 */
using System;
using System.Linq;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.OperationLogs;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.WorkingDay
{
   internal class TripRepository
   {
      /// <summary>
      /// The column-to-property mapping is shared with UpdateTrip: TRIP_RealID takes Trip.Id,
      /// TRIP_TReserved the TextField, TRIP_LReserved the IntegerField and TRIP_NReserved the
      /// DecimalField.
      /// </summary>
      private const string InsertNewTrip = @"
         insert into Trip 
               (TRIP_ID,
               TRIP_RealID,
               TRIP_Number,
               TRIP_Start,
               TRIP_End,
               TRIP_TReserved,
               TRIP_LReserved,
               TRIP_NReserved,
               USR_ID)
         values
               (@trip_id,
               @trip_realid,
               @trip_number,
               @trip_start,
               @trip_end,
               @trip_treserved,
               @trip_lreserved,
               @trip_nreserved,
               @usr_id)";

      /// <summary>
      /// Overwrites every column except the key, so every property of the trip must hold its
      /// current value.
      /// </summary>
      private const string UpdateTrip = @"
         update Trip set
                TRIP_RealID = @trip_realid,
                TRIP_Number = @trip_number,
                TRIP_Start = @trip_start,
                TRIP_End = @trip_end,
                TRIP_TReserved = @trip_treserved,
                TRIP_LReserved = @trip_lreserved,
                TRIP_NReserved = @trip_nreserved,
                USR_ID = @usr_id
         where TRIP_ID = @trip_id ";

      /// <summary>
      /// Counts every trip of the user whose start falls on the same local calendar day as the
      /// given date. The end time is not checked.
      /// </summary>
      private const string FinishedTripsForDayStatement = @"
         select count(*)
           from Trip
          where date(Trip.TRIP_Start,'localtime') = date(@date,'localtime')
            and Trip.USR_ID = @usr_id";

      /// <summary>
      /// Adds up every cash register item booked on the trip.
      /// </summary>
      private const string GetTotalNotDepositedStatement = @"
         select sum(CashRegisterItem.CRI_Sum) 
         from CashRegisterItem 
         where CashRegisterItem.TRIP_ID = @tripId";

      internal void StartTrip(Trip trip, User user, string applicationType)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () =>
               {
                  // SaveTrip runs first so that a new trip already has its internal id when the
                  // DayBegin log is created with it.
                  SaveTrip(trip, user);
                  OperationLog.CreateNewLog(OperationCode.DayBegin, trip.TripInternalId, user, trip.TripInternalId, null, null, applicationType);
               });
      }

      /// <summary>
      /// Unlike StartTrip, this links the new DayEnd log to the trip's earlier DayBegin log.
      /// </summary>
      internal void EndTrip(Trip trip, User user, string applicationType)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () =>
               {
                  // The trip is saved before the lookup, so TripInternalId is set and the .Value
                  // below cannot fail for a new trip.
                  SaveTrip(trip, user);

                  var operationLogs = user.OperationLogs;
                  var filter = new OperationLogCollectionFilterBuilder();
                  // Looks for the DayBegin log that references this trip. That log is passed to
                  // the DayEnd log, or null when none is found, and the first match is used if
                  // there are several.
                  filter.FilterOperationLogsWithRefId(trip.TripInternalId.Value);
                  filter.FilterOperationLogsWithCodes(OperationCode.DayBegin);

                  operationLogs.LoadItems(filter);
                  var dayBeginOpLog = operationLogs.FirstOrDefault();

                  OperationLog.CreateNewLog(OperationCode.DayEnd, trip.TripInternalId, user, trip.TripInternalId, null, dayBeginOpLog, applicationType);
               });
      }

      /// <summary>
      /// The count covers stored Trip rows only, so a trip that has not been saved yet is not
      /// included.
      /// </summary>
      internal int GetFinishedTripsCount(User user, DateTime date)
      {
         // The result is cached by the database layer, as cacheCommand is true.
         return DatabaseContext.Current.Database.ExecuteScalar<int>(FinishedTripsForDayStatement,
                                                                                cacheCommand: true,
                                                                                parameters: new DbParameter[]
                                                                                               {
                                                                                                  new DbIntParameter("usr_id", user.UserInternalId),
                                                                                                  new DbDateTimeParameter("date", date)
                                                                                               });
      }

      internal decimal GetTotalNotDepositedValue(Trip trip)
      {
         return DatabaseContext.Current.Database.ExecuteScalar<decimal>(GetTotalNotDepositedStatement,
                                                                                true,
                                                                                new DbIntParameter("tripId", trip.TripInternalId));
      }

      private void SaveTrip(Trip trip, User user)
      {
         // A null id marks a trip that has never been stored: it gets an id from the device's
         // generator and is inserted. Otherwise the existing row is updated.
         if (trip.TripInternalId == null)
         {
            // The user parameter is used here only for its device; the row's USR_ID comes from
            // trip.User.
            var dataBaseGenerator = new DatabaseIdGenerator(user.Device);
            trip.TripInternalId = dataBaseGenerator.GenerateTabId(DatabaseTable.Trip);

            // This parameter list mirrors the one for the update below, so a column added to one
            // statement needs adding to both lists.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertNewTrip, true,
                                                             new DbIntParameter("trip_id", trip.TripInternalId),
                                                             new DbIntParameter("usr_id", trip.User.UserInternalId),
                                                             new DbStringParameter("trip_realid", trip.Id, true),
                                                             new DbStringParameter("trip_number", trip.Number, true),
                                                             new DbDateTimeParameter("trip_start", trip.Start),
                                                             new DbDateTimeParameter("trip_end", trip.End),
                                                             new DbStringParameter("trip_treserved", trip.TextField, true),
                                                             new DbIntParameter("trip_lreserved", trip.IntegerField),
                                                             new DbDecimalParameter("trip_nreserved", trip.DecimalField));
         }
         else
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTrip, true,
                                                             new DbIntParameter("trip_id", trip.TripInternalId),
                                                             new DbIntParameter("usr_id", trip.User.UserInternalId),
                                                             new DbStringParameter("trip_realid", trip.Id, true),
                                                             new DbStringParameter("trip_number", trip.Number, true),
                                                             new DbDateTimeParameter("trip_start", trip.Start),
                                                             new DbDateTimeParameter("trip_end", trip.End),
                                                             new DbStringParameter("trip_treserved", trip.TextField, true),
                                                             new DbIntParameter("trip_lreserved", trip.IntegerField),
                                                             new DbDecimalParameter("trip_nreserved", trip.DecimalField));
         }
      }
   }
}
