/*
 * Loads, for one user, a database-backed collection of task definitions, either across all
 * customers or scoped to a single customer. Each constructor builds the query from constant SQL
 * fragments. A distinct key selection is read from a join source that resolves group customers,
 * the latest task log and any active deployment, and where-conditions are appended to it. Named
 * parameters for type codes, the current date, the user and the customer are bound alongside.
 * LoadItems lets a filter builder set its parameters, turns the requested TaskSorting values into
 * ORDER BY expressions, then hands off to the base loader. CreatePrimaryKey turns each result row
 * into a key, and Load turns a key back into a Task that shares the collection's user and owner
 * customer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Tasks
{
   /// <summary>
   /// Keys pair a task id with an optional customer id, so one task definition can appear once per
   /// customer.
   /// </summary>
   public class TaskCollection : BusinessObjectCollection<TaskPrimaryKey, Task>
   {
      /// <summary>
      /// The customer of the task's customer group wins over the task's own CUS_ID. The CustomerId
      /// alias is reused by the customer conditions and by the TaskLogStatus subquery. Distinct
      /// collapses repeated (task, customer) pairs produced by the joins.
      /// </summary>
      private const string PrimaryKeyFieldName = 
         @"
         distinct TaskDefinition.TD_ID as TaskInternalId, coalesce(CusGroup.CUS_ID, TaskDefinition.CUS_ID) as CustomerId";

      /// <summary>
      /// A customer group joins only if it is valid on the current date, and a null bound counts as
      /// open. CusGroup then yields one row per member customer. TaskLogStatus is the newest
      /// non-postponed log for that task and customer, ordered by time and then by id. It takes
      /// this user's logs, or any user's logs when the task has a user group and is to be done by
      /// anyone. In SQLite, "is" also matches two nulls.
      /// </summary>
      private const string DataSourceStatement =
         @"
         TaskDefinition
            left outer join GroupDefinition
              on GroupDefinition.GRP_ID = TaskDefinition.GRP_IDCus
             and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeTask)) <= date(@currentDateTimeTask) 
             and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeTask)) >= date(@currentDateTimeTask) 
            left outer join CusGroup
              on CusGroup.GRP_ID = GroupDefinition.GRP_ID
            left outer join TaskLog as TaskLogStatus
              on TaskLogStatus.TL_ID = (select TaskLog.TL_ID 
                                          from TaskLog
                                         where TaskLog.TD_ID = TaskDefinition.TD_ID
                                           and (  (    TaskDefinition.GRP_IDUSR is not NULL 
                                                   and TaskDefinition.TD_ToBeDoneBy = @toBeDoneByAnnyone)
                                                or TaskLog.USR_ID = @userId)
                                           and TaskLog.CUS_ID is CustomerId
                                           and TaskLog.TL_Postponed = 0
                                         order by TaskLog.TL_Datetime desc, TaskLog.TL_ID desc limit 1)
            left outer join ActiveDeployment 
              on  TaskDefinition.TD_ID = ActiveDeployment.TD_ID
              and ActiveDeployment.CUS_ID = @customerId
              and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTimeTask))
                   or (ActiveDeployment.AD_ValidTill is NULL))
              and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTimeTask))
                   or (ActiveDeployment.AD_ValidFrom is NULL)
                  )";

      /// <summary>
      /// The two codes come from IntTypeTask and IntTypeAutomaticTask.
      /// </summary>
      private const string OnlyTaskStatement =
         @"
         and (TaskDefinition.TD_INTTYPE = @intType
               or TaskDefinition.TD_INTTYPE = @automaticTaskIntType)";


      private const string OnlyNotCustomerStatement =
         @"
         and CustomerId is null";

      private const string OnlyCustomersStatement =
         @"
         and CustomerId is not NULL";

      private const string OnlyCustomerStatement =
         @"
         and CustomerId = @customerId";

      /// <summary>
      /// Keeps tasks that have no assigned user or are assigned to this user.
      /// </summary>
      private const string OnlyNoOtherSingleUserTaskStatement =
         @"
         and (   (TaskDefinition.USR_ID is NULL) 
              or (TaskDefinition.USR_ID = @userId))";

      /// <summary>
      /// Drops tasks tied to a route or a route group.
      /// </summary>
      private const string OnlyValidTasksStatement =
         @"
         and TaskDefinition.ROU_ID is null
         and TaskDefinition.GRP_IDRoute is null ";

      /// <summary>
      /// A task whose ST_ID is null never satisfies the equality, so it is excluded here.
      /// </summary>
      private const string OnlyTasksBelongingToUserSalesTeamsCondition =
         @"
      AND EXISTS (select 1 
                  from User_tabST
                  where     User_tabST.ST_ID = TaskDefinition.ST_ID
                        AND User_tabST.USR_ID = @userId)";

      /// <summary>
      /// Like the user condition, but for the customer's sales teams; it is used only by the
      /// customer-scoped constructor.
      /// </summary>
      private const string OnlyTasksBelongingToCustomerSalesTeamsCondition =
         @"
      AND EXISTS (select 1 
                     from CustomerST
                     where     CustomerST.ST_ID = TaskDefinition.ST_ID
                           AND CustomerST.CUS_ID = @customerId)";

      private const string OnlyIsNotHiddenTaskStatement =
         @"
         and (TaskDefinition.TD_HiddenInList = 0)";

      internal const string OnlyIsNotHiddenTaskForActivityStatement =
         @"
         and (   TaskDefinition.TD_HiddenInList = 0
              or (
                       TaskDefinition.TD_HiddenInList = 1
                   and exists (select 1 from TaskAppointmentTypeAssignment
                               where TaskDefinition.TD_ID = TaskAppointmentTypeAssignment.TD_ID
                                 and TaskAppointmentTypeAssignment.APP_Type = @appType)
                  )
             )";

      private readonly User _user;
      /// <summary>
      /// Null in user-wide collections; Load and CreatePrimaryKey then take the customer from each
      /// row instead.
      /// </summary>
      private readonly Customer _customerOwner;
      /// <summary>
      /// Makes a user-wide collection. The customerId parameter gets no value here because no
      /// single customer is selected. The user must not be null, since its id is read while the
      /// base call is built.
      /// </summary>
      internal TaskCollection
            (
               User user,
               bool customerTasks,
               bool userTasks,
               bool onlyVisibleTasks
            )
            : base(
               PrimaryKeyFieldName,
               DataSourceStatement,
               OnlyTaskStatement
               + OnlyValidTasksStatement
               + OnlyNoOtherSingleUserTaskStatement
               + GetConditionTask(customerTasks, userTasks)
               + OnlyTasksBelongingToUserSalesTeamsCondition,
               new DbIntParameter("intType", IntTypeTask),
               new DbIntParameter("automaticTaskIntType", IntTypeAutomaticTask),
               new DbDateParameter("currentDateTimeTask", CurrentDateTime.Instance.Get()),
               new DbIntParameter("userId", user.UserInternalId),
               new DbIntParameter("customerId")
            )
      {
         _user = user;
         _customerOwner = null;

         if (onlyVisibleTasks)
         { 
            // Hides tasks flagged TD_HiddenInList.
            AddDefaultCondition(OnlyIsNotHiddenTaskStatement);
         }

         var toBeDoneByToDbValueConverter = new ToBeDoneByToDbValueConverter();

         // The empty condition only registers the toBeDoneByAnnyone parameter, which the
         // TaskLogStatus subquery in the data source references.
         AddDefaultCondition(string.Empty, new DbStringParameter("toBeDoneByAnnyone", toBeDoneByToDbValueConverter.Convert(UserGroupAssignmentType.Anyone), true));

         // Default order is newest TD_ValidFrom first; LoadItems replaces it.
         this.SetItemsOrder(new SortingDescription("TaskDefinition.TD_ValidFrom", SortingDirection.Descending));
      }

      /// <summary>
      /// Makes a collection for one customer. Both user and customer are dereferenced, so neither
      /// may be null. Only tasks of teams shared with both the user and the customer pass.
      /// </summary>
      internal TaskCollection(User user, Customer customer, CustomerActivity activity, bool onlyVisibleTasks)
         : base(
            PrimaryKeyFieldName,
            DataSourceStatement,
            OnlyTaskStatement
            + OnlyValidTasksStatement
            + OnlyNoOtherSingleUserTaskStatement
            + OnlyCustomerStatement
            + OnlyTasksBelongingToUserSalesTeamsCondition
            + OnlyTasksBelongingToCustomerSalesTeamsCondition,
            new DbIntParameter("intType", IntTypeTask),
            new DbIntParameter("automaticTaskIntType", IntTypeAutomaticTask),
            new DbDateParameter("currentDateTimeTask", CurrentDateTime.Instance.Get()),
            new DbIntParameter("userId", user.UserInternalId),
            new DbIntParameter("customerId", customer.CustomerInternalId)
         )
      {
         _user = user;
         _customerOwner = customer;

         if (onlyVisibleTasks)
         {
            // With an activity, tasks hidden in lists stay visible when linked to that activity's
            // appointment type.
            if (activity != null)
               AddDefaultCondition(OnlyIsNotHiddenTaskForActivityStatement, 
                  new DbIntParameter("appType", activity.Type.CodelistItemInternalId));
            else
               AddDefaultCondition(OnlyIsNotHiddenTaskStatement);
         }

         var toBeDoneByToDbValueConverter = new ToBeDoneByToDbValueConverter();

         AddDefaultCondition(string.Empty, new DbStringParameter("toBeDoneByAnnyone", toBeDoneByToDbValueConverter.Convert(UserGroupAssignmentType.Anyone), true));

         this.SetItemsOrder(new SortingDescription("TaskDefinition.TD_ValidFrom", SortingDirection.Descending));
      }

      internal static int IntTypeTask
      {
         get
         {
            return 1;
         }
      }
      internal static int IntTypeAutomaticTask
      {
         get
         {
            return 6;
         }
      }

      public Task GetTask(TaskPrimaryKey taskPrimaryKey)
      {
         // Delegates to the base lookup by key.
         return this.GetObjectByInternalId(taskPrimaryKey);
      }

      public Task GetTaskAtIndex(int index)
      {
         return this.GetObjectAtIndex(index);
      }

      public Task AddTask()
      {
         // Builds a new Task owned by the collection's user and owner customer, which is null for
         // user-wide collections.
         return new Task(_user, _customerOwner);
      }

      public Task AddAutomaticTask()
      {
         // Same as AddTask, with the extra flag that marks the task as automatic.
         return new Task(_user, _customerOwner, true);
      }

      /// <summary>
      /// Loads a collection of tasks.
      /// </summary>
      /// <remarks>
      /// Other members of the collection are not loaded at this time. 
      /// Use the ItemCount property to determine how many members are in the collection.
      /// Use the GetTaskAtIndex method to retrieve each member of the collection.
      /// </remarks>
      public IEnumerable<TaskPrimaryKey> LoadItems(TaskCollectionFilterBuilder filterBuilder, params TaskSorting[] sortings)
      {
         // The filters get their parameters from the collection's user first; a null filterBuilder
         // throws here.
         filterBuilder.SetParametersForFilters(_user);

         // Clears the sorting parameters left from an earlier call, so repeated loads do not pile
         // them up.
         this.ClearSortingParameter();

         var sortingDescriptions = new List<SortingDescription>();

         // Each sorting becomes one ORDER BY key in the given order. A value not matched below
         // adds nothing, and no sortings yields an empty order.
         foreach (var sorting in sortings)
         {
            if (sorting == TaskSorting.TaskDeadlineAscending)
            {
               // A null deadline is replaced by a far date, so it sorts last when ascending.
               // Descending needs no coalesce because SQLite ranks nulls lowest.
               sortingDescriptions.Add(new SortingDescription("coalesce(TaskDefinition.TD_Deadline, '9999-01-01')", SortingDirection.Ascending));
            }
            else if (sorting == TaskSorting.TaskDeadlineDescending)
            {
               sortingDescriptions.Add(new SortingDescription("TaskDefinition.TD_Deadline", SortingDirection.Descending));
            }
            else if (sorting == TaskSorting.TaskPriorityAscending)
            {
               // A task with an active deployment for the customer is ranked as @taskHighPriority,
               // whatever its stored priority.
               sortingDescriptions.Add(new SortingDescription("(case when (ActiveDeployment.AD_ID is not null) then @taskHighPriority else TaskDefinition.TD_Priority end)", SortingDirection.Ascending));
            }
            else if (sorting == TaskSorting.TaskPriorityDescending)
            {
               sortingDescriptions.Add(new SortingDescription("(case when (ActiveDeployment.AD_ID is not null) then @taskHighPriority else TaskDefinition.TD_Priority end)", SortingDirection.Descending));
            }
            else if (sorting == TaskSorting.TaskSubjectAscending)
            {
               sortingDescriptions.Add(new SortingDescription("TaskDefinition.TD_Subject", SortingDirection.Ascending));
            }
            else if (sorting == TaskSorting.TaskSubjectDescending)
            {
               sortingDescriptions.Add(new SortingDescription("TaskDefinition.TD_Subject", SortingDirection.Descending));
            }

            else if (sorting == TaskSorting.TaskValidFromAscending)
            {
               sortingDescriptions.Add(new SortingDescription("coalesce(TaskDefinition.TD_ValidFrom, '9999-01-01')", SortingDirection.Ascending));
            }
            else if (sorting == TaskSorting.TaskValidFromDescending)
            {
               sortingDescriptions.Add(new SortingDescription("TaskDefinition.TD_ValidFrom", SortingDirection.Descending));
            }

            else if (sorting == TaskSorting.TaskMandatoryAscending)
            {
               // Scores 1 for a mandatory task that has no deadline or is due by today, and 0
               // otherwise. It uses the database's date('now') rather than @currentDateTimeTask.
               sortingDescriptions.Add(new SortingDescription("(case when (TaskDefinition.TD_Mandatory = 1 and (TaskDefinition.TD_Deadline is NULL or date(TaskDefinition.TD_Deadline) <= date('now'))) then 1 else 0 end)", SortingDirection.Ascending));
            }
            else if (sorting == TaskSorting.TaskMandatoryDescending)
            {
               sortingDescriptions.Add(new SortingDescription("(case when (TaskDefinition.TD_Mandatory = 1 and (TaskDefinition.TD_Deadline is NULL or date(TaskDefinition.TD_Deadline) <= date('now'))) then 1 else 0 end)", SortingDirection.Descending));
            }

            else if (sorting == TaskSorting.TaskStatusAscending)
            {
               // A task without a matching log counts as status 0.
               sortingDescriptions.Add(new SortingDescription("coalesce(TaskLogStatus.TL_Status, 0)", SortingDirection.Ascending));
            }
            else if (sorting == TaskSorting.TaskStatusDescending)
            {
               sortingDescriptions.Add(new SortingDescription("coalesce(TaskLogStatus.TL_Status, 0)", SortingDirection.Descending));
            }

            else if (sorting == TaskSorting.ActivityEndScheduleAscending)
            {
               // End of the activity the task log was written in; logs outside an activity sort last.
               sortingDescriptions.Add(new SortingDescription("coalesce((select Appointment.APP_End from Appointment where Appointment.APP_ID = TaskLogStatus.APP_ID), '9999-01-01')", SortingDirection.Ascending));
            }
            else if (sorting == TaskSorting.TaskScheduleEndAscending)
            {
               sortingDescriptions.Add(new SortingDescription("coalesce(TaskDefinition.TD_ValidTill, '9999-01-01')", SortingDirection.Ascending));
            }
            else if (sorting == TaskSorting.CreationDateDescending)
            {
               // Sorts on the latest matching log time; tasks without a log have null and come
               // last.
               sortingDescriptions.Add(new SortingDescription("TaskLogStatus.TL_Datetime", SortingDirection.Descending));
            }
            else if (sorting == TaskSorting.TaskNumberDescending)
            {
               sortingDescriptions.Add(new SortingDescription("TaskDefinition.TD_RealID", SortingDirection.Descending));
            }
            else if (sorting == TaskSorting.TaskLineItemIdDescending)
            {
               sortingDescriptions.Add(new SortingDescription("TaskLogStatus.TL_ID", SortingDirection.Descending));
            }
            else if (sorting == TaskSorting.TaskId)
            {
               sortingDescriptions.Add(new SortingDescription("TaskDefinition.TD_ID", SortingDirection.Ascending));
            }
            else if (sorting == TaskSorting.UserGroup)
            {
               sortingDescriptions.Add(new SortingDescription("TaskDefinition.GRP_IDUSR", SortingDirection.Ascending));
            }
         }

         // Always added, so the priority expressions can bind @taskHighPriority whichever sortings
         // were requested.
         this.AddSortingParameter(new DbIntParameter("taskHighPriority", (int)TaskPriority.High));

         this.SetItemsOrder(sortingDescriptions);
         
         // The base loader runs the query with the filters and the order set above.
         return base.LoadItems(filterBuilder);
      }

      protected override Task Load(TaskPrimaryKey primaryKey)
      {
         // The owner customer is preferred; otherwise the key's customer id, when present, becomes
         // a new Customer, and null means no customer.
         return new Task
            (
               _user, 
               _customerOwner != null ? _customerOwner : (primaryKey.CustomerInternalId.HasValue ? new Customer(primaryKey.CustomerInternalId.Value) : null), 
               primaryKey.TaskInternalId,
               (CodelistItem)null
            );
      }

      internal override TaskPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
      {
         // A null task id becomes 0. In a customer-scoped collection the owner's id replaces the
         // row's CustomerId.
         return new TaskPrimaryKey(dataReaderData.GetIntValue("TaskInternalId").GetValueOrDefault(), _customerOwner != null ? (int?)_customerOwner.CustomerInternalId : dataReaderData.GetIntValue("CustomerId"));
      }

      /// <summary>
      /// Maps the two flags to a condition: customer only gives CustomerId not null, user only
      /// gives CustomerId null, and both true adds nothing. Both false appends "1 = 2", so for
      /// example (false, false) loads no rows.
      /// </summary>
      private static string GetConditionTask(bool customerTasks, bool userTasks)
      {
         var condition = string.Empty;

         if (customerTasks && !userTasks)
         {
            condition = OnlyCustomersStatement;
         }
         else if (!customerTasks && userTasks)
         {
            condition = OnlyNotCustomerStatement;
         }
         else if (!customerTasks && !userTasks)
         {
            condition = " and 1 = 2";
         }
         
         return condition;
      }
   }
}
