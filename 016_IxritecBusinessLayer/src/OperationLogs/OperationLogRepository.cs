/*
 * Records operation log entries for enabled operation codes and fills in their GPS position
 * afterwards. Insert reads the code's flags and writes a row with empty coordinates, using an id
 * from the device's generator. When the user's configuration enables GPS tracking, it also starts
 * a background task that fetches the current position. That task hands the database update to the
 * business-layer dispatcher, so the row gets its coordinates some time after Insert has returned
 * its id.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;
using System;
using System.Threading.Tasks;

namespace Ixritec.BusinessLayer.OperationLogs
{
   internal class OperationLogRepository
   {
      private const string InsertOperationLogStatement = @"
         insert into OperationLog(
            DEV_ID, 
            OL_ID, 
            OL_DATETIME,
            OL_Lat,
            OL_Long,
            OC_RefID, 
            OC_ID,
            TRIP_ID,
            USR_ID,
            OC_DefinitionRefID,
            OL_ID_Start,
            OL_ApplicationType,
            OL_Note,
            APP_ID)
         values( 
            @devId,
            @olId,
            @olDatetime,
            @olLat,
            @olLong,
            @olRefId,
            @ocId,
            @tripId,
            @usrId,
            @ocDefRefId,
            @startLogId,
            @olApplicationType,
            @olNote,
            @appId)";

      /// <summary>
      /// Returns at most one flags value for the code. Insert looks only at its lowest bit.
      /// </summary>
      private const string OperationCodeFlagStatement = @"
         select OperationCodes.OC_Flags as Flags
           from OperationCodes
          where OperationCodes.OC_ID = @ocId";

      /// <summary>
      /// These are instance fields, so they only serialize work started through the same repository
      /// instance. The first lock keeps coordinate lookups one at a time, and the second does the
      /// same for coordinate updates.
      /// </summary>
      private readonly object _getCoorinatesAndUpdateOperationLogCooridnatesLock = new object();
      private readonly object _updateOperationLogCooridnatesLock = new object();

      private const string UpdateCoordinatesInOperationLog = @"
         update OperationLog
         set
            OL_Lat = @olLat,
            OL_Long = @olLong
         where
            OL_ID = @olId";

      /// <summary>
      /// Bit mask for the enabled flag in OC_Flags.
      /// </summary>
      private const int FlagEnableCode = 1;

      /// <summary>
      /// Returns the new log id, or null when nothing was written because the code is unknown or
      /// disabled, or user is null. When startOperationLog is given, its id is stored as the start
      /// log.
      /// </summary>
      internal int? Insert(
         OperationCode operationCode,
         long? refInternalId,
         User user,
         int? tripId,
         int? definitionRefInternalId,
         OperationLog startOperationLog,
         string applicationType,
         int? activityId,
         string note = null)
      {
         int? operationLogInternalIdToReturn = null;
         bool enabled = false;

         // Check if operation code has flag 'enabled' on 1:
         using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(OperationCodeFlagStatement, true, new DbIntParameter("ocId", (int)operationCode)))
         {
            // A missing row or null flags count as 0. For example, flags 5 gives 5 & 1 = 1 and
            // logging is enabled, while flags 4 gives 0 and the insert is skipped.
            enabled = reader != null && ((reader.GetIntValue("Flags") ?? 0) & FlagEnableCode) == 1;
         }

         // Check if user exsists:
         if (enabled && user != null)
         {
            // Insert a row in OperationLog table:
            var idGenerator = new DatabaseIdGenerator(user.Device);
            // The id is generated per device and kept so it can be returned and later passed to
            // the coordinate update.
            var internalId = idGenerator.GenerateTabId(DatabaseTable.OperationLog);
            operationLogInternalIdToReturn = internalId;
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertOperationLogStatement, true,
               new DbIntParameter("devId", user.Device.DeviceInternalId),
               new DbIntParameter("olId", internalId),
               new DbDateTimeParameter("olDatetime", CurrentDateTime.Instance.Get()),
               new DbDoubleParameter("olLat", null),
               new DbDoubleParameter("olLong", null),
               new DbBigIntParameter("olRefId", refInternalId),
               new DbIntParameter("tripId", tripId),
               new DbIntParameter("ocId", (int)operationCode),
               new DbIntParameter("usrId", user.UserInternalId),
               new DbIntParameter("ocDefRefId", definitionRefInternalId),
               new DbIntParameter("startLogId", startOperationLog == null ? (int?)null : startOperationLog.OperationLogInternalId),
               new DbStringParameter("olApplicationType", applicationType, true),
               new DbStringParameter("olNote", note, true),
               new DbIntParameter("appId", activityId));

            if (user.Configuration.GpsTracking && GeographicCoordinatesContext.Current != null)
            {
               // This runs off the calling thread, so Insert does not wait for a position fix.
               Task.Run(() =>
               {
                  GetAndUpdateCoordinates(internalId);
               });
            }
         }
         return operationLogInternalIdToReturn;
      }

      private void GetAndUpdateCoordinates(int operationLogInternalId)
      {
         lock (_getCoorinatesAndUpdateOperationLogCooridnatesLock)
         {
            // The context is read again because this runs later on another thread. With no
            // provider or no coordinates, the row keeps its null values.
            var geographicCoordinatesProvider = GeographicCoordinatesContext.Current.GeographicCoordinatesProvider;
            if (geographicCoordinatesProvider != null)
            {
               var geographicCoordinates = geographicCoordinatesProvider.GetCurrentCoordinates(GeographicCoordinatesProviderAccuracy.Default);
               if (geographicCoordinates != null)
               {
                  // The values are copied into locals before dispatching, so the update closure
                  // carries plain values rather than the coordinates object.
                  var latitude = geographicCoordinates.Latitude;
                  var longitude = geographicCoordinates.Longitude;
                  // The database write is queued on the dispatcher rather than done on the
                  // background task thread.
                  BusinessLayerStateInternal.Instance.Dispatcher.Dispatch(() =>
                  {
                     UpdateCoordinates(operationLogInternalId, latitude, longitude);
                  });
               }
            }
         }
      }

      /// <summary>
      /// Changes only the latitude and longitude of an existing row. If no row has the id, nothing
      /// changes.
      /// </summary>
      private void UpdateCoordinates(int operationLogInternalId, double? latitude, double? longitude)
      {
         lock (_updateOperationLogCooridnatesLock)
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateCoordinatesInOperationLog, true,
               new DbDoubleParameter("olLat", latitude),
               new DbDoubleParameter("olLong", longitude),
               new DbIntParameter("olId", operationLogInternalId));
         }
      }
   }
}
