/*
 * Persists tasks to TaskDefinition and their status history to TaskLog, using the SQL constants
 * below with named parameters through DatabaseContext.Current.Database. Save writes the definition
 * (an insert for a new task, an update for an existing one, nothing for a read-only one) and then
 * passes the status to SaveEditableTaskLog, all inside one ExecuteWithinTransaction call.
 * SaveStatus runs only the status part. SaveEditableTaskLog inserts a TaskLog row when the status
 * changed and, for a completed task that recurs after completion, copies the definition and its
 * attachments into a follow-up task. After each write the ids stored in the database are copied
 * back onto the Task, so the next Save compares against what is actually stored.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.Tasks.Repository
{
   internal class TaskRepository
   {
      /// <summary>
      /// Used only when the task has a user group, to turn ToBeDoneBy into the TD_ToBeDoneBy column
      /// value; otherwise that column gets null.
      /// </summary>
      private ToBeDoneByToDbValueConverter _toBeDoneByToDbValueConverter;

      /// <summary>
      /// Shared by Save for a brand-new task and by CreateRecurrentTask for the follow-up copy.
      /// TD_ID receives the generated internal id and TD_RealID receives the definition id (null
      /// for new tasks).
      /// </summary>
      private const string InsertTaskStatement = @"
         insert into TaskDefinition(
            TD_ID,
            TD_RealID,
            TD_Subject, 
            TD_IntType,
            TD_Type,
            TD_Priority,
            TD_ValidFrom, 
            TD_ValidTill,
            TD_Deadline,
            TD_RecurDefinition,
            TD_RecurAfterCompletion,
            TD_RecurID,
            TD_Value,
            TD_Cmd,
            TD_CmdParam,
            TD_CostCenter,
            TD_Flags,
            TD_Mandatory,
            TD_TReserved,
            TD_LReserved,
            TD_NReserved,
            TD_Creator, 
            USR_ID,
            GRP_IDUsr,
            CUS_ID,
            APP_ID,
            MA_ID,
            ST_ID, 
            TD_ToBeDoneBy,
            TD_Notice)
         values (
            @taskInternalId,
            @taskId,
            @subject,
            @intType,
            @type,
            @priority,
            @validFrom,
            @validTill,
            @deadline,
            @recurDefinition,
            @recurAfterCompletion,
            @recurId,
            @value,
            @cmd,
            @cmdParam,
            @costCenter,
            @flags,
            @mandatory,
            @tReserved,
            @lReserved,
            @nReserved,
            @creator,
            @userInternalId,
            @userGroupInternalId,
            @customerInternalId,
            @activityInternalId,
            @campaignInternalId,
            @salesTeamInternalId,
            @toBeDoneBy,
            @note)";

      /// <summary>
      /// Writes only the columns a user can edit on an existing task; recurrence, flags, creator,
      /// reserved and sales-team columns keep their stored values.
      /// </summary>
      private const string UpdateTaskStatement = @"
         update TaskDefinition
            set TD_Subject = @subject, 
                TD_Priority = @priority,
                TD_Type = @type,
                TD_ValidFrom = @validFrom, 
                TD_ValidTill = @validTill,
                TD_Deadline = @deadline,
                TD_Cmd = @cmd,
                TD_CmdParam = @cmdParam,
                USR_ID = @userInternalId,
                GRP_IDUsr = @userGroupInternalId,
                TD_ToBeDoneBy = @toBeDoneBy,
                CUS_ID = @customerInternalId,
                TD_Notice = @note,
                TD_ToBeDoneBy = @toBeDoneBy
         where TD_ID = @taskInternalId";

      private const string DeleteTaskStatement = @"
         delete 
           from TaskDefinition          
         where TD_ID = @taskInternalId";

      /// <summary>
      /// Every status change becomes a new row, keyed by the task's TD_ID and a freshly generated
      /// TL_ID.
      /// </summary>
      private const string InsertTaskLogStatement = @"
         insert into TaskLog(
            TD_ID,
            TL_ID, 
            TL_Status, 
            TL_Datetime,
            TL_RefValue, 
            TL_Flags,              
            USR_ID, 
            CUS_ID, 
            APP_ID,
            TRIP_ID,
            AD_ID)
         values (
            @taskInternalId,
            @taskLogInternalId,
            @status,
            @lastChange,
            @refValue,
            @flags,
            @userInternalId,
            @customerInternalId,
            @activityInternalId,
            @tripId,
            @activeDeploymentId)";

      private const string UpdateTaskLogStatement = @"
         update TaskLog
            set TL_Status = @status,
                TL_Datetime = @lastChange,
                APP_ID = @activityInternalId,
                TL_RefValue = @refValue,
                TRIP_ID = @tripId, 
                AD_ID = @activeDeploymentId
          where TD_ID = @taskInternalId
            and TL_ID = @taskLogInternalId";

      /// <summary>
      /// Used by Delete to remove all status history of one task before its definition row.
      /// </summary>
      private const string DeleteTaskLogsStatement = @"
         delete 
           from TaskLog
          where TD_ID = @taskInternalId";

      /// <summary>
      /// Used by Delete so that no fulfillment row is left pointing at the deleted task's TD_ID.
      /// </summary>
      private const string DeleteAppointmentStepFulfillmentStatement = @"
         delete 
           from AppointmentStepFulfillment
          where TD_ID = @taskInternalId";

      /// <summary>
      /// Used by UpdateRefId to change only TL_RefValue of a single log row, leaving status and
      /// time as they are.
      /// </summary>
      private const string UpdateRefValueTaskLogStatement = @"
         update TaskLog
            set TL_RefValue = @refValue
          where TD_ID = @taskInternalId
            and TL_ID = @taskLogInternalId";

      /// <summary>
      /// Returns a row when any definition names the given task in TD_RecurID, that is, when a
      /// follow-up copy already exists.
      /// </summary>
      private const string ExistRecurrentTaskDefinition = @"
         select 1
           from TaskDefinition 
          where TaskDefinition.TD_RecurID = @parentTaskId
      ";

      /// <summary>
      /// Marks a newly inserted definition in EditableTaskDefinitions; Save calls this only in its
      /// new-task branch.
      /// </summary>
      private const string InsertTemporaryEditableTaskDefinitionsStatement = @"
         insert into EditableTaskDefinitions(
            TD_ID)
         values (
            @tdId)";

      /// <summary>
      /// Copies one DocLib row with INSERT ... SELECT: it takes the new DL_ID, points DL_RefID at
      /// the new task, clears DL_RefID2 and keeps every other column. If no row has the parent id,
      /// nothing is inserted.
      /// </summary>
      private const string InsertTaskAttachmentStatement = @"
         insert into DocLib(
            DL_ID,
            DL_RealID,
            DL_Name,
            DL_IntType,
            DL_Type,
            DL_Keywords,
            DL_LastConChange,
            DL_Flags,
            DL_RefTab,
            DL_RefID,
            DL_RefID2,
            DL_StorageFileName,
            DL_Note)
         SELECT 
            @docLibInternalId,
            DL_RealID,
            DL_Name,
            DL_IntType,
            DL_Type,
            DL_Keywords,
            DL_LastConChange,
            DL_Flags,
            DL_RefTab,
            @taskInternalId,
            null,
            DL_StorageFileName,
            DL_Note
          FROM DocLib
         WHERE DL_ID = @parentDocLibInternalId";

      /// <summary>
      /// Copies every DocLibST row of the parent document, zero or many, onto the new document id.
      /// </summary>
      private const string InsertTaskAttachmentSTStatement = @"
         insert into DocLibST(
            DL_ID,
            ST_ID,
            DLST_Flags)
         SELECT 
            @docLibInternalId,
            ST_ID,
            DLST_Flags
          FROM DocLibST
         WHERE DL_ID = @parentDocLibInternalId";


      internal TaskRepository()
      {
         _toBeDoneByToDbValueConverter = new ToBeDoneByToDbValueConverter();
      }

      internal void Save(Task task, CustomerActivity activity, Trip trip, Customer customerOwner)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {

            // A task without a type stores null in TD_Type.
            var typeInternalId = task.Type != null ? task.Type.CodelistItemInternalId : (int?)null;
            var intType = 0;

            // A read-only task skips both definition writes, but its status is still logged by
            // SaveEditableTaskLog below.
            if (!task.IsReadOnly)
            {
               // A null TaskInternalId is what marks an unsaved task; the id is generated from the
               // user's device and set on the task before the insert, so the insert and any log
               // rows use the same value.
               if (task.TaskInternalId == null)//A new task
               {
                  int? userGroupInternalId = task.UserGroup != null ? (int?)null : task.User.UserInternalId; //when there is a userGroup the task is accesible to all the users in the group. so we don't specify an userInternalId
                  var idGen = new DatabaseIdGenerator(task.User.Device);
                  task.TaskInternalId = idGen.GenerateTabId(DatabaseTable.TaskDefinition);
                  var customerInternalId = task.Customer?.CustomerInternalId;

                  // For an automatic task, creator is null and activityInternalId holds the given
                  // activity's id (null when no activity is passed); other tasks store the creator
                  // and no activity. A TaskCommand.Empty command is stored as null, and toBeDoneBy
                  // is set only when a user group exists.
                  DatabaseContext.Current.Database.ExecuteNonQuery(
                       InsertTaskStatement,
                       false,
                       new DbIntParameter("taskInternalId", task.TaskInternalId),
                       new DbStringParameter("taskId", null),
                       new DbStringParameter("subject", task.Subject),
                       new DbIntParameter("intType", task.IsAutomatic ? TaskCollection.IntTypeAutomaticTask : TaskCollection.IntTypeTask),//TD_IntType
                       new DbIntParameter("type", typeInternalId),
                       new DbIntParameter("priority", (int)task.Priority),
                       new DbDateParameter("validFrom", task.ValidFrom),
                       new DbDateParameter("validTill", task.ValidTill),
                       new DbDateParameter("deadline", task.Deadline),
                       new DbStringParameter("recurDefinition", null), //TD_RecurDefinition
                       new DbBoolParamter("recurAfterCompletion", false),//TD_RecurAfterCompletion
                       new DbIntParameter("recurId", (int?)null),
                       new DbIntParameter("value", (int?)null),//TD_Value
                       new DbIntParameter("cmd", (task.Command == TaskCommand.Empty) ? (int?)null : ((int)task.Command)),  //server will translate 0 to NULL
                       new DbStringParameter("cmdParam", task.CommandParam),
                       new DbIntParameter("costCenter", (int?)null),//TD_CostCenter
                       new DbIntParameter("flags", 0),//TD_Flags
                       new DbBoolParamter("mandatory", false),//TD_Mandatory
                       new DbStringParameter("tReserved", null), //TD_TReserved 
                       new DbIntParameter("lReserved", (int?)null),//TD_LReserved 
                       new DbIntParameter("nReserved", (int?)null),//TD_NReserved       
                       new DbIntParameter("creator", task.IsAutomatic ? (int?)null : task.Creator.UserInternalId),
                       new DbIntParameter("userInternalId", userGroupInternalId),
                       new DbIntParameter("userGroupInternalId", task.UserGroup?.GroupInternalId),
                       new DbIntParameter("customerInternalId", customerInternalId),
                       new DbIntParameter("activityInternalId", task.IsAutomatic && activity != null ? activity.ActivityInternalId : (int?)null),
                       new DbIntParameter("campaignInternalId", (int?)null),
                       new DbIntParameter("salesTeamInternalId", task.SalesTeam.SalesTeamInternalId),
                       new DbStringParameter("toBeDoneBy", task.UserGroup != null ? _toBeDoneByToDbValueConverter.Convert(task.ToBeDoneBy) : null),
                       new DbStringParameter("note", task.Note));

                  // These values are copied back so the next Save takes the update branch and can
                  // tell whether the customer has changed since.
                  task.CustomerId = customerInternalId;
                  task.UserId = userGroupInternalId;
                  task.InitialCustomerId = customerInternalId;

                  // Runs inside the same transaction as the insert above.
                  InsertTemporaryEditableTaskDefinitions(task);
               }
               else//An existing task
               {
                  //we have to update the customerInd in the taskDefinition if it was changed
                  //we ask to this difference because if CustomerId is null it means that the record 
                  //on the dataBase has the TD_CUS_ID = null and we must keep them synchonized.
                  var customerInternalId = task.InitialCustomerId == task.Customer?.CustomerInternalId
                     ? task.CustomerId
                     : task.Customer?.CustomerInternalId;

                  // Mirrors the insert rule: when a group is set, USR_ID is cleared so the whole
                  // group sees the task; otherwise the previously stored user id is kept.
                  int? userId = (task.UserGroup == null) ? task.UserId : (int?)null;

                  DatabaseContext.Current.Database.ExecuteNonQuery(
                      UpdateTaskStatement,
                      false,
                      new DbStringParameter("subject", task.Subject),
                      new DbIntParameter("priority", (int)task.Priority),
                      new DbIntParameter("type", typeInternalId),
                      new DbDateParameter("validFrom", task.ValidFrom),
                      new DbDateParameter("validTill", task.ValidTill),
                      new DbDateParameter("deadline", task.Deadline),
                      new DbIntParameter("cmd", task.Command == TaskCommand.Empty ? (int?)null : ((int)task.Command)), //server will translate 0 to NULL,
                      new DbStringParameter("cmdParam", task.CommandParam),
                      new DbIntParameter("userInternalId", userId),
                      new DbIntParameter("userGroupInternalId", task.UserGroup?.GroupInternalId),
                      new DbIntParameter("customerInternalId", customerInternalId),
                      new DbStringParameter("toBeDoneBy", task.UserGroup != null ? _toBeDoneByToDbValueConverter.Convert(task.ToBeDoneBy) : null),
                      new DbStringParameter("note", task.Note),
                      new DbIntParameter("taskInternalId", task.TaskInternalId));

                  // Copying the written values back means a later Save compares against the new
                  // stored customer.
                  task.CustomerId = customerInternalId;
                  task.UserId = userId;
                  task.InitialCustomerId = customerInternalId;
               }
            }

            // Runs for new, existing and read-only tasks alike, inside the same transaction as the
            // definition write.
            SaveEditableTaskLog(task, activity, trip, customerOwner);
         });
      }

      /// <summary>
      /// Writes only the status log and any recurrent follow-up, never the definition columns,
      /// inside its own transaction.
      /// </summary>
      internal void SaveStatus(Task task, CustomerActivity activity, Trip trip, Customer customerOwner)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            SaveEditableTaskLog(task, activity, trip, customerOwner);
         });
      }

      /// <summary>
      /// Shared by Save and SaveStatus so both apply the same logging and recurrence rules.
      /// </summary>
      private void SaveEditableTaskLog(Task task, CustomerActivity activity, Trip trip, Customer customerOwner)
      {
         // GetEditableTaskLog can return null, in which case neither a log nor a follow-up task is
         // written. Example: StatusDb null and Status NotStarted means nothing is logged; StatusDb
         // NotStarted and Status Completed means a row is logged.
         var editableTaskLog = task.GetEditableTaskLog();
         // A status change is logged when the stored status exists, differs from the current one
         // and is not Rejected, or when nothing is stored yet and the status is not NotStarted. Once a
         // log is stored as Rejected, this method never writes another row for it.
         if (editableTaskLog != null
            && ((editableTaskLog.StatusDb != null && editableTaskLog.StatusDb != editableTaskLog.Status && editableTaskLog.StatusDb != TaskStatus.Rejected)
               || (editableTaskLog.StatusDb == null && editableTaskLog.Status != TaskStatus.NotStarted)))
         {
            // Activity and trip are optional; a missing one stores null in APP_ID or TRIP_ID.
            SaveTaskLog(task, editableTaskLog, activity?.GetActivityInternalId(), trip?.TripInternalId, customerOwner);
         }

         // This check does not depend on whether a log was written just now, so a task already
         // stored as Completed reaches CreateRecurrentTask on every save. ExistRecurrentTask then
         // keeps it from inserting a second copy.
         if (editableTaskLog != null
            && task.IsRecurrentAfterCompletion
            && editableTaskLog.Status == TaskStatus.Completed
            && editableTaskLog.StatusDb != TaskStatus.Rejected)
         {
            CreateRecurrentTask(task);
         }
      }

      /// <summary>
      /// Dependent fulfillment and log rows are removed before the definition row they reference by
      /// TD_ID, all in one transaction.
      /// </summary>
      internal void Delete(Task task)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            DatabaseContext.Current.Database.ExecuteNonQuery(
              DeleteAppointmentStepFulfillmentStatement,
              false,
              new DbIntParameter("taskInternalId", task.TaskInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
               DeleteTaskLogsStatement,
               false,
               new DbIntParameter("taskInternalId", task.TaskInternalId));

            DatabaseContext.Current.Database.ExecuteNonQuery(
               DeleteTaskStatement,
               false,
               new DbIntParameter("taskInternalId", task.TaskInternalId));
         });
      }

      /// <summary>
      /// Runs outside any transaction of its own. It expects the log to have been saved already;
      /// with a null TaskLogInternalId the WHERE clause matches no row.
      /// </summary>
      internal void UpdateRefId(Task task, EditableTaskLog editableTaskLog, int refId)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            UpdateRefValueTaskLogStatement,
            false,
            new DbIntParameter("refValue", refId),
            new DbIntParameter("taskInternalId", task.TaskInternalId),
            new DbIntParameter("taskLogInternalId", editableTaskLog.TaskLogInternalId));
      }

      /// <summary>
      /// Never updates an existing log row. When the check passes it inserts a new row with a new
      /// TL_ID and the current time, then records the written status in StatusDb, so a repeated
      /// call with the same status writes nothing.
      /// </summary>
      internal void SaveTaskLog(Task task, EditableTaskLog editableTaskLog, int? activityInternalId, int? tripId, Customer customerOwner)
      {
         // Example: a log that already has an id and whose Status equals StatusDb is skipped; a
         // log without an id is always inserted, even if its status has not changed.
         if (editableTaskLog.TaskLogInternalId == null || editableTaskLog.Status != editableTaskLog.StatusDb)
         {
            int? customerInternalId = null;
            // The owning customer is optional; without one, CUS_ID is stored as null.
            if (customerOwner != null)
            {
               customerInternalId = customerOwner.CustomerInternalId;
            }

            var idGen = new DatabaseIdGenerator(task.User.Device);
            // Overwrites any earlier TaskLogInternalId, so the object then refers to the newest
            // row, which is the one UpdateRefId later targets.
            editableTaskLog.TaskLogInternalId = idGen.GenerateTabId(DatabaseTable.TaskLog);
            editableTaskLog.StatusLastChange = CurrentDateTime.Instance.Get();

            DatabaseContext.Current.Database.ExecuteNonQuery(
                InsertTaskLogStatement,
                false,
                new DbIntParameter("taskInternalId", task.TaskInternalId),
                new DbIntParameter("taskLogInternalId", editableTaskLog.TaskLogInternalId),
                new DbIntParameter("status", (int)editableTaskLog.Status),
                new DbDateTimeParameter("lastChange", editableTaskLog.StatusLastChange),
                new DbIntParameter("refValue", editableTaskLog.RefValue),
                new DbIntParameter("flags", 0),
                new DbIntParameter("userInternalId", task.User.UserInternalId),
                new DbIntParameter("customerInternalId", customerInternalId),
                new DbIntParameter("activityInternalId", activityInternalId),
                new DbIntParameter("tripId", tripId),
                new DbIntParameter("activeDeploymentId", task.ActiveDeploymentInternalId ));

            editableTaskLog.StatusDb = editableTaskLog.Status;
         }
      }

      /// <summary>
      /// Inserts a copy of the parent definition with TD_RecurID set to the parent's id,
      /// recalculated dates, no user group and recurAfterCompletion true, then copies the parent's
      /// attachments. It does nothing when a copy already exists.
      /// </summary>
      internal void CreateRecurrentTask(Task parentTask)
      {
         if (!ExistRecurrentTask(parentTask))
         {
            var idGen = new DatabaseIdGenerator(parentTask.User.Device);
            var taskInternalId = idGen.GenerateTabId(DatabaseTable.TaskDefinition);

            var typeInternalId = parentTask.Type != null ? parentTask.Type.CodelistItemInternalId : (int?)null;
            var customerInternalId = parentTask.Customer != null ? parentTask.Customer.CustomerInternalId : (int?)null;
            // The tuple is used as valid-from, valid-till and deadline, in that order, for the new
            // definition.
            var dates = RecurrentTaskDatesCalculator.GetDatesForRecurrentTask(parentTask.ValidFrom, parentTask.ValidTill, parentTask.Deadline);

            // Unlike a new task from Save, the copy keeps the parent's definition id, value, cost
            // center, flags, mandatory mark, reserved columns and campaign.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                  InsertTaskStatement,
                  false,
                  new DbIntParameter("taskInternalId", taskInternalId),
                  new DbStringParameter("taskId", parentTask.DefinitionId),
                  new DbStringParameter("subject", parentTask.Subject),
                  new DbIntParameter("intType", TaskCollection.IntTypeTask),//TD_IntType
                  new DbIntParameter("type", typeInternalId),
                  new DbIntParameter("priority", (int)parentTask.Priority),
                  new DbDateParameter("validFrom", dates.Item1),
                  new DbDateParameter("validTill", dates.Item2),
                  new DbDateParameter("deadline", dates.Item3),
                  new DbStringParameter("recurDefinition", parentTask.RecurrencyDefinition),//TD_RecurDefinition
                  new DbBoolParamter("recurAfterCompletion", true),//TD_RecurAfterCompletion
                  new DbIntParameter("recurId", parentTask.TaskInternalId),
                  new DbDecimalParameter("value", parentTask.Value),//TD_Value
                  new DbIntParameter("cmd", (parentTask.Command == TaskCommand.Empty) ? (int?)null : ((int)parentTask.Command)),  //server will not translate 0 to NULL
                  new DbStringParameter("cmdParam", parentTask.CommandParam),
                  new DbIntParameter("costCenter", parentTask.CostCenter?.CodelistItemInternalId),//TD_CostCenter
                  new DbIntParameter("flags", parentTask.Flags),//TD_Flags
                  new DbBoolParamter("mandatory", parentTask.IsMandatory),//TD_Mandatory
                  new DbStringParameter("tReserved", parentTask.TReserved), //TD_TReserved 
                  new DbIntParameter("lReserved", parentTask.LReserved),//TD_LReserved 
                  new DbDecimalParameter("nReserved", parentTask.NReserved),//TD_NReserved       
                  new DbIntParameter("creator", parentTask.Creator?.UserInternalId),
                  new DbIntParameter("userInternalId", parentTask.User?.UserInternalId),
                  new DbIntParameter("userGroupInternalId", (int?)null),
                  new DbIntParameter("customerInternalId", customerInternalId),
                  new DbIntParameter("campaignInternalId", parentTask.CampaignId),
                  new DbIntParameter("salesTeamInternalId", parentTask.SalesTeam?.SalesTeamInternalId),
                  new DbStringParameter("toBeDoneBy", null),
                  new DbStringParameter("note", parentTask.Note));

            // LoadItems yields the DocLib internal ids of the parent's attachments; each one is
            // copied separately.
            var allAttachmentInternalIds = parentTask.Attachments.LoadItems().ToList();
            if (allAttachmentInternalIds.Count > 0)
            {
               foreach (int attachmentInternalId in allAttachmentInternalIds)
               {
                  // One new id per attachment, shared by both inserts so the copied DocLibST rows
                  // point at the copied DocLib row.
                  var docLibInternalId = idGen.GenerateTabId(DatabaseTable.DocLib);
                  DatabaseContext.Current.Database.ExecuteNonQuery(
                     InsertTaskAttachmentStatement,
                     false,
                     new DbIntParameter("docLibInternalId", docLibInternalId),
                     new DbIntParameter("taskInternalId", taskInternalId),
                     new DbIntParameter("parentDocLibInternalId", attachmentInternalId));

                  DatabaseContext.Current.Database.ExecuteNonQuery(
                     InsertTaskAttachmentSTStatement,
                     false,
                     new DbIntParameter("docLibInternalId", docLibInternalId),
                     new DbIntParameter("parentDocLibInternalId", attachmentInternalId));
               }
            }
         }
      }

      /// <summary>
      /// Only checks whether the query returned a row; the reader is disposed before returning.
      /// </summary>
      private bool ExistRecurrentTask(Task task)
      {
         using (var dr = DatabaseContext.Current.Database.ExecuteQueryTopOne(ExistRecurrentTaskDefinition,true,new DbIntParameter("@parentTaskId", task.TaskInternalId)))
         {
            return dr != null;
         }
      }

      /// <summary>
      /// Stores only the task's TD_ID.
      /// </summary>
      private void InsertTemporaryEditableTaskDefinitions(Task task)
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InsertTemporaryEditableTaskDefinitionsStatement,
            false,
            new DbIntParameter("@tdId", task.TaskInternalId));
      }
   }
}
