/*
 * Lists a customer's objectives that have no activity, newest first, through the base collection's
 * key-based loading. The data source joins TaskDefinition with the ids that appear in TaskLog. The
 * filter keeps this customer's objective rows that have no activity, route or route group.
 * Objectives can be added here or moved in bulk to the current activity.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Objectives.Repository;

namespace Ixritec.BusinessLayer.Objectives
{
   public class FutureObjectiveCollection : BusinessObjectCollection<int, FutureObjective>
   {
      #region Query parts

      /// <summary>
      /// The subquery takes distinct TD_IDs, so a definition with several log rows still yields
      /// exactly one joined row.
      /// </summary>
      private const string DataSourceStatement = @"
         TaskDefinition
            left outer join (select distinct TD_ID from TaskLog) TaskLog
              on TaskLog.TD_ID = TaskDefinition.TD_ID";

      private const string OnlyObjectivesStatement = @"
         and TaskDefinition.TD_INTTYPE = @intType";

      private const string OnlyCustomerStatement = @"
         and TaskDefinition.CUS_ID = @customerId";

      /// <summary>
      /// A null activity id is what this collection filters on, so no activity parameter is passed
      /// to the base constructor.
      /// </summary>
      private const string OnlyFutureStatement = @"
         and TaskDefinition.APP_ID is NULL";

      private const string OnlyValidObjectivesStatement = @"
         and TaskDefinition.ROU_ID is null
         and TaskDefinition.GRP_IDRoute is null ";

      #endregion
      private readonly ObjectiveRepository _objectiveRepository = new ObjectiveRepository();
      private readonly Customer _customer;
      private readonly CustomerActivity _currentActivity;

      #region Constructors

      internal FutureObjectiveCollection(Customer customer, CustomerActivity currentActivity)
         : base
         (
            "TaskDefinition.TD_ID",
            DataSourceStatement,
            OnlyObjectivesStatement + OnlyCustomerStatement + OnlyFutureStatement + OnlyValidObjectivesStatement,
            new DbIntParameter("intType", CustomerObjectives.ObjectivesInternalType),
            new DbIntParameter("customerId", customer.CustomerInternalId)
         )
      {
         this._customer = customer;
         this._currentActivity = currentActivity;

         SetItemsOrder(new SortingDescription("TaskDefinition.TD_VALIDFROM", SortingDirection.Descending)
            , new SortingDescription("TaskDefinition.TD_ID", SortingDirection.Descending));
      }

      #endregion

      #region Methods

      public FutureObjective GetFutureObjective(int objectiveInternalId)
      {
         return this.GetObjectByInternalId(objectiveInternalId);
      }

      public FutureObjective GetFutureObjectiveAtIndex(int index)
      {
         return this.GetObjectAtIndex(index);
      }

      public FutureObjective AddObjective(string description)
      {
         if (string.IsNullOrWhiteSpace(description))
         {
            throw new System.InvalidOperationException();
         }

         // No activity id is passed, so the new row satisfies the APP_ID is NULL filter.
         var objective = new FutureObjective(this._objectiveRepository.AddObjective(this._customer,
            this._currentActivity, description), this._customer, this._currentActivity);

         this.InsertItem(objective, 0);

         return objective;
      }

      public void MarkAllFutureObjectivesAsCurrent()
      {
         // The loop walks from the end because DeleteItem removes entries. With Count 3 it visits
         // indices 2, 1 and 0, and each removal leaves the lower, still unvisited indices
         // unchanged. If MarkAsCurrent throws partway, the objectives already processed stay moved
         // and removed.
         for (int i = Count - 1; i >= 0; i--)
         {
            var futureObjective = GetFutureObjectiveAtIndex(i);
            futureObjective.MarkAsCurrent();
            DeleteItem(futureObjective);
         }
      }

      /// <summary>
      /// The base collection calls this for each key. Each objective reloads its own row.
      /// </summary>
      protected override FutureObjective Load(int primaryKey)
      {
         return new FutureObjective(primaryKey, _customer, _currentActivity);
      }
      #endregion
   }
}
