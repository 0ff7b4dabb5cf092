/*
 * Reads and writes objectives as a TaskDefinition row plus TaskLog status entries. `FillObjective`
 * loads the description, the newest status and the ids a caller needs to keep. `AddObjective` and
 * `Save` create or update rows, and the Mark methods move an objective between current and future
 * by setting or clearing APP_ID. New ids come from a `DatabaseIdGenerator` tied to the user's
 * device. `AddObjective` and `DeleteObjective` run their statements in one transaction.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using DbWrappers = Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Objectives.Repository
{
   internal class ObjectiveRepository
   {
        /// <summary>
        /// The left join gives one row per non-postponed log entry, with the newest first. An
        /// objective with no such entry still yields one row, whose log columns are null.
        /// </summary>
        private const string ObjectiveStatement = @"
         select TaskDefinition.TD_ID as ObjectiveInternalId,
                TaskDefinition.TD_SUBJECT as Description,
                TaskDefinition.APP_ID as ActivityId,
                TaskLog.TL_ID as ObjectiveItemInternalId,
                TaskLog.TL_STATUS as StatusId,
                TaskLog.TRIP_ID as TripId
         from TaskDefinition
              left outer join TaskLog
                on TaskLog.TD_ID = TaskDefinition.TD_ID
               and TaskLog.TL_Postponed = 0
         where TaskDefinition.TD_ID = @tdId
         order by TaskLog.TL_Datetime desc";
      private const string InsertObjectiveStatement = @"
         insert into TaskDefinition (
            TD_ID, 
            ST_ID, 
            USR_ID, 
            CUS_ID,  
            TD_SUBJECT, 
            TD_INTTYPE, 
            TD_PRIORITY, 
            TD_VALIDFROM,
            TD_CREATOR, 
            TD_FLAGS, 
            APP_ID) 
         values (
            @tdId,
            @stId,
            @userId,
            @customerId,
            @tdSubject,
            @tdIntType,
            @tdPriority,
            @tdValidFrom,
            @userId,
            0,
            @activityId)";
      private const string InsertObjectiveItemStatement = @"
         insert into TaskLog (
            TL_ID,            
            TD_ID,              
            USR_ID, 
            CUS_ID, 
            TL_STATUS, 
            TL_Datetime,
            TRIP_ID,
            TL_FLAGS) 
         values (
            @trId,
            @tdId,
            @userId,
            @customerId,
            @trStatus,
            @trDate,
            @tripId,
            0)";
      private const string UpdateObjectiveStatement = @"
         update TaskDefinition 
            set TD_SUBJECT = @tdSubject
          where TD_ID = @tdId";
      /// <summary>
      /// Besides the status and trip, the entry's time is overwritten, so it becomes the newest
      /// entry for later latest-status queries.
      /// </summary>
      private const string UpdateObjectiveItemStatement = @"
         update TaskLog 
            set TL_STATUS = @trStatus,
                TL_Datetime = @trDate,
                TRIP_ID = @tripId
          where TL_ID = @trId";
      private const string DeleteObjectiveStatement = @"
         delete from TaskDefinition
          where TD_ID = @tdId";
      private const string DeleteObjectiveItemStatement = @"
         delete from TaskLog
          where TL_ID = @trId";
      /// <summary>
      /// Setting APP_ID to an activity id marks the objective as current; setting it to null marks
      /// it as future.
      /// </summary>
      private const string MarkAsCurrentOrFutureStatement = @"
         update TaskDefinition 
            set APP_ID = @activityId
          where TD_ID = @tdId";
      /// <summary>
      /// Only this customer's objectives with no activity (future ones) are moved to the given
      /// activity.
      /// </summary>
      private const string MarkAllFutureAsCurrentStatement = @"
         update TaskDefinition 
            set APP_ID = @activityId
          where CUS_ID = @customerId
            and APP_ID is null";
      /// <summary>
      /// Written into TD_PRIORITY for every objective inserted here.
      /// </summary>
      private const int ObjectivePriority = 5;

      /// <summary>
      /// The field checker is created only on the first validation call.
      /// </summary>
      private readonly Lazy<CheckFields> _checkFields;

      internal ObjectiveRepository()
      {
         _checkFields = new Lazy<CheckFields>(() => new CheckFields());
      }

      /// <summary>
      /// The ids are nullable because the query's log and activity columns can be null.
      /// </summary>
      internal struct FillObjectiveOutParams
      {
         internal int? ObjectiveItemInternalId { get; set; }
         internal int? ActivityInternalId { get; set; }
         internal int? TripInternalId { get; set; }
      }

      /// <summary>
      /// Because of the left join, a missing row means no TaskDefinition with that id exists. An
      /// objective with no log entries is reported as NotStarted with a null item id, which makes
      /// `Save` insert a new entry.
      /// </summary>
      internal FillObjectiveOutParams FillObjective(IObjective objective, int objectiveInternalId)
      {
         FillObjectiveOutParams outParams = new FillObjectiveOutParams();

         using (DbWrappers.DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(ObjectiveStatement, true,
                                                                                                     new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("tdId", objectiveInternalId) }))
         {
            if (row == default(DbWrappers.DbDataReaderRow))
               throw new RecordNotFoundException();

            objective.Description = row.GetStringValue("Description", true);

            int? objectiveStatus = row.GetIntValue("StatusId");

            if (objectiveStatus != null)
               objective.Status = (ObjectiveStatus) objectiveStatus;
            else
               objective.Status = ObjectiveStatus.NotStarted;

            outParams.ObjectiveItemInternalId = row.GetIntValue("ObjectiveItemInternalId");
            outParams.ActivityInternalId = row.GetIntValue("ActivityId");
            outParams.TripInternalId = row.GetIntValue("TripId");
         }

         return outParams;
      }

      /// <summary>
      /// The activity supplies the user, device and sales team, while `activityInternalId` is what
      /// goes into APP_ID. Leaving it null creates a future objective. The id is captured from
      /// inside the transaction lambda, and both the definition and an initial NotStarted entry
      /// with no trip are inserted.
      /// </summary>
      internal int AddObjective(Customer customer, CustomerActivity activity, string tdSubject, int? activityInternalId = null)
      {
         int objectiveId = 0;
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(activity.User.Device);

            objectiveId = idGenerator.GenerateTabId(DatabaseTable.TaskDefinition);
            int trObjectiveItemId = idGenerator.GenerateTabId(DatabaseTable.TaskLog);

            InsertObjective(objectiveId, customer, activity, tdSubject, activityInternalId);
            InsertObjectiveItem(objectiveId, trObjectiveItemId, customer, activity, null);
         });

         return objectiveId;
      }

      /// <summary>
      /// Only the single log entry named by `objectiveItemInternalId` is deleted. When it is null,
      /// only the definition row is removed.
      /// </summary>
      internal void DeleteObjective(int objectiveInternalId, int? objectiveItemInternalId)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteObjectiveStatement,
                                                             false,
                                                             new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("tdId", objectiveInternalId) });
            if (objectiveItemInternalId != null)
               DatabaseContext.Current.Database.ExecuteNonQuery(DeleteObjectiveItemStatement,
                                                                false,
                                                                new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("trId", objectiveItemInternalId) });
         });
      }

      /// <summary>
      /// Returns IsValid unless the mandatory-field check fails. That check is currently the only
      /// rule applied.
      /// </summary>
      internal ObjectiveValidationResult GetObjectiveValidation(IObjective objective)
      {
         ObjectiveValidationResult returnItem = ObjectiveValidationResult.IsValid;

         // check if mandatory fields are filled
         if (!_checkFields.Value.AreMandatoryFieldsFilled(objective))
            returnItem = ObjectiveValidationResult.MandatoryFieldHasNoValue;

         return returnItem;
      }

      /// <summary>
      /// Saves the description, then writes the status. With no existing entry, a new one is
      /// inserted and then given objective.Status. Otherwise the existing
      /// entry gets the status, the current time and the trip. Returns the entry id in use, and the
      /// caller should keep it for the next save.
      /// </summary>
      internal int Save(int objectiveInternalId, int? objectiveItemInternalId, Customer customer, CustomerActivity currentActivity, IObjective objective, Trip trip)
      {
         UpdateObjective(objectiveInternalId, objective.Description);

         if (objectiveItemInternalId == null)
         {
            DatabaseIdGenerator idGenerator = new DatabaseIdGenerator(currentActivity.User.Device);
            objectiveItemInternalId = idGenerator.GenerateTabId(DatabaseTable.TaskLog);

            InsertObjectiveItem(objectiveInternalId, objectiveItemInternalId.Value, customer, currentActivity, trip);
            // The insert always writes NotStarted, so this update applies the objective's real
            // status.
            UpdateObjectiveItem(objectiveItemInternalId.Value, objective.Status, trip);
         }
         else
         {
            UpdateObjectiveItem(objectiveItemInternalId.Value, objective.Status, trip);
         }

         return objectiveItemInternalId.Value;
      }

      /// <summary>
      /// Assigns the objective to the given activity, making it current.
      /// </summary>
      internal void MarkFutureAsCurrent(int objectiveInternalId, int currentActivityInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(MarkAsCurrentOrFutureStatement, true,
                                                          new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("activityId", currentActivityInternalId),
                                                                                         new DbWrappers.DbIntParameter("tdId", objectiveInternalId) });
      }

      /// <summary>
      /// The null activity id clears APP_ID, turning the objective back into a future one.
      /// </summary>
      internal void MarkCurrentAsFuture(int objectiveInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(MarkAsCurrentOrFutureStatement, true,
                                                          new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("activityId", (int?)null),
                                                                                         new DbWrappers.DbIntParameter("tdId", objectiveInternalId) });
      }

      /// <summary>
      /// Moves every future objective of the customer into the current activity in one statement.
      /// </summary>
      internal void MarkAllFutureAsCurrent(int customerInternalId, int currentActivityInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(MarkAllFutureAsCurrentStatement, false,
                                                          new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("activityId", currentActivityInternalId),
                                                                                         new DbWrappers.DbIntParameter("customerId", customerInternalId) });
      }

      /// <summary>
      /// TD_VALIDFROM gets today's date with no time part, and ST_ID comes from the user's default
      /// sales team.
      /// </summary>
      private void InsertObjective(int objectiveId, Customer customer, CustomerActivity activity, string tdSubject, int? activityInternalId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(InsertObjectiveStatement,
                                                          false,
                                                          new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("tdId", objectiveId),
                                                                                         new DbWrappers.DbIntParameter("stId", activity.User.DefaultSalesTeam.SalesTeamInternalId),
                                                                                         new DbWrappers.DbIntParameter("userId", activity.User.UserInternalId),
                                                                                         new DbWrappers.DbIntParameter("customerId", customer.CustomerInternalId),
                                                                                         new DbWrappers.DbStringParameter("tdSubject", tdSubject, true),
                                                                                         new DbWrappers.DbIntParameter("tdIntType", CustomerObjectives.ObjectivesInternalType),
                                                                                         new DbWrappers.DbIntParameter("tdPriority", ObjectivePriority),
                                                                                         new DbWrappers.DbDateParameter("tdValidFrom", CurrentDateTime.Instance.Get().Date),
                                                                                         new DbWrappers.DbIntParameter("activityId", activityInternalId) });
      }

      /// <summary>
      /// The status is always NotStarted and the time is now. A null trip leaves TRIP_ID null
      /// through the `?.` operator.
      /// </summary>
      private void InsertObjectiveItem(int objectiveId, int objectiveItemId, Customer customer, CustomerActivity activity, Trip trip)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
                     InsertObjectiveItemStatement,
                     false,
                     new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("trId", objectiveItemId),
                                                    new DbWrappers.DbIntParameter("tdId", objectiveId),
                                                    new DbWrappers.DbIntParameter("userId", activity.User.UserInternalId),
                                                    new DbWrappers.DbIntParameter("customerId", customer.CustomerInternalId),
                                                    new DbWrappers.DbIntParameter("trStatus", (int)ObjectiveStatus.NotStarted),
                                                    new DbWrappers.DbIntParameter("tripId", trip?.TripInternalId),
                                                    new DbWrappers.DbDateTimeParameter("trDate", CurrentDateTime.Instance.Get()) });
      }

      private void UpdateObjective(int objectiveInternalId, string tdSubject)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(UpdateObjectiveStatement,
                                                          false,
                                                          new DbWrappers.DbParameter[] { new DbWrappers.DbStringParameter("tdSubject", tdSubject, true),
                                                                                         new DbWrappers.DbIntParameter("tdId", objectiveInternalId) });
      }

      /// <summary>
      /// A null trip clears TRIP_ID on the existing entry, rather than keeping the old trip.
      /// </summary>
      private void UpdateObjectiveItem(int objectiveItemInternalId, ObjectiveStatus objectiveStatus, Trip trip)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
                     UpdateObjectiveItemStatement,
                     false,
                     new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("trStatus", (int)objectiveStatus),
                                                    new DbWrappers.DbDateTimeParameter("trDate", CurrentDateTime.Instance.Get()),
                                                    new DbWrappers.DbIntParameter("trId", objectiveItemInternalId),
                                                    new DbWrappers.DbIntParameter("tripId", trip?.TripInternalId) });
      }
   }
}
