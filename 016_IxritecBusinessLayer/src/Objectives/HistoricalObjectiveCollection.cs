/*
 * Lists the objectives a customer has already completed, for display during a visit. The
 * constructor binds the customer, the current activity and the Completed status into fixed SQL
 * text and a parameter list, and hands them to the base collection with a sort order. The base
 * collection supplies lookup by id or by position, and `Load` builds each `HistoricalObjective`
 * from its TD_ID with the same customer and activity.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using DbWrappers = Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Objectives
{
   /// <summary>
   /// Lists a customer's past objectives for a visit: those of the objectives type, belonging to
   /// the customer, not tied to the current activity, whose latest non-postponed status entry is
   /// Completed, and with no route or route group set.
   /// </summary>
   public class HistoricalObjectiveCollection : BusinessObjectCollection<int, HistoricalObjective>
   {
      private readonly Customer _customer;
      private readonly CustomerActivity _currentActivity;

      /// <summary>
      /// The derived table keeps a TaskLog row only when its time equals the newest non-postponed
      /// time for the same TD_ID and customer. Postponed entries are therefore skipped, not counted
      /// as latest. For example, an entry Completed at 10:00 followed by a postponed one at 11:00
      /// still counts as Completed.
      /// </summary>
      private const string DataSourceStatement = @"
         TaskDefinition
            join (select *
                    from TaskLog
                   where TaskLog.TL_DateTime = (select Max(TaskLog2.TL_DateTime)
                                                  from TaskLog as TaskLog2
                                                 where TaskLog2.TL_Postponed = 0 
                                                   and TaskLog2.CUS_ID = @customerId 
                                                   and TaskLog2.TD_ID = TaskLog.TD_ID
                                              group by TaskLog2.TD_ID
                                                 limit 1)) as LastTaskLog
              on LastTaskLog.TD_ID = TaskDefinition.TD_ID";

      private const string OnlyObjectivesStatement = @"
         and TaskDefinition.TD_INTTYPE = @intType";

      private const string OnlyCustomerStatement = @"
         and TaskDefinition.CUS_ID = @customerId";

      /// <summary>
      /// Objectives tied to the visit being handled are left out even when their latest status is
      /// Completed.
      /// </summary>
      private const string OnlyHistoricalStatement = @"
         and TaskDefinition.APP_ID <> @activityId
         and LastTaskLog.TL_STATUS = @trStatus";

      private const string OnlyValidObjectivesStatement = @"
         and TaskDefinition.ROU_ID is null
         and TaskDefinition.GRP_IDRoute is null ";

      internal HistoricalObjectiveCollection(Customer customer, CustomerActivity currentActivity)
         : base("TaskDefinition.TD_ID", DataSourceStatement, OnlyObjectivesStatement + OnlyCustomerStatement + OnlyHistoricalStatement + OnlyValidObjectivesStatement,
               new DbWrappers.DbParameter[] { new DbWrappers.DbIntParameter("intType", CustomerObjectives.ObjectivesInternalType),
                                              new DbWrappers.DbIntParameter("customerId", customer.CustomerInternalId),
                                              new DbWrappers.DbIntParameter("activityId", currentActivity.GetActivityInternalId()),
                                              new DbWrappers.DbIntParameter("trStatus", (int)ObjectiveStatus.Completed) })
      {
         _customer = customer;
         _currentActivity = currentActivity;

         // Newest valid-from date comes first, and TD_ID descending orders objectives that share a
         // date.
         SetItemsOrder(new SortingDescription("TaskDefinition.TD_VALIDFROM", SortingDirection.Descending),
                       new SortingDescription("TaskDefinition.TD_ID", SortingDirection.Descending));
      }

      public HistoricalObjective GetHistoricalObjective(int objectiveInternalId)
      {
         return GetObjectByInternalId(objectiveInternalId);
      }

      public HistoricalObjective GetHistoricalObjectiveAtIndex(int index)
      {
         return GetObjectAtIndex(index);
      }

      /// <summary>
      /// Each loaded objective gets the same customer and activity the collection was built with.
      /// </summary>
      protected override HistoricalObjective Load(int primaryKey)
      {
         return new HistoricalObjective(primaryKey, _customer, _currentActivity);
      }
   }
}
