/*
 * Lists the objectives of one customer that belong to the given activity, using the base
 * collection's key-based loading over TaskDefinition rows. The constructor passes a where-clause
 * fragment assembled from the query parts, together with its parameters. Load turns each primary
 * key into a CurrentObjective. New objectives are created in the database first, then loaded back
 * and placed at the front of the list.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Objectives.Repository;
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Objectives
{
   public class CurrentObjectiveCollection : BusinessObjectCollection<int, CurrentObjective>
   {
      #region Query parts

      /// <summary>
      /// Each fragment begins with "and" so the fragments can be chained one after another in the
      /// constructor.
      /// </summary>
      private const string OnlyObjectivesStatement = @"
         and TaskDefinition.TD_INTTYPE = @intType ";

      private const string OnlyCustomerStatement = @"
         and TaskDefinition.CUS_ID = @customerId";

      private const string OnlyCurrentStatement = @"
         and TaskDefinition.APP_ID = @activityId";

      /// <summary>
      /// Rows that carry a route or route group id are excluded.
      /// </summary>
      private const string OnlyValidObjectivesStatement = @"
         and TaskDefinition.ROU_ID is null
         and TaskDefinition.GRP_IDRoute is null ";

      #endregion
      private readonly ObjectiveRepository _objectiveRepository = new ObjectiveRepository();
      private readonly Customer _customer;
      private readonly CustomerActivity _currentActivity;
      internal CurrentObjectiveCollection(Customer customer, CustomerActivity currentActivity)
         : base
         (
            "TD_ID",
            "TaskDefinition",
            OnlyObjectivesStatement + OnlyCustomerStatement + OnlyCurrentStatement + OnlyValidObjectivesStatement,
            new DbIntParameter("intType", CustomerObjectives.ObjectivesInternalType),
            new DbIntParameter("customerId", customer.CustomerInternalId),
            new DbIntParameter("activityId", currentActivity.GetActivityInternalId())
         )
      {
         this._customer = customer;
         this._currentActivity = currentActivity;

         // Rows are ordered newest valid-from date first. TD_ID breaks ties, so rows with equal
         // dates keep a stable order.
         SetItemsOrder(new SortingDescription("TaskDefinition.TD_VALIDFROM", SortingDirection.Descending)
            , new SortingDescription("TaskDefinition.TD_ID", SortingDirection.Descending));
      }

      #region Methods

      public CurrentObjective GetCurrentObjective(int objectiveInternalId)
      {
         return this.GetObjectByInternalId(objectiveInternalId);
      }

      public CurrentObjective GetCurrentObjectiveAtIndex(int index)
      {
         return this.GetObjectAtIndex(index);
      }

      public CurrentObjective AddObjective(string description)
      {
         if (string.IsNullOrWhiteSpace(description))
         {
            throw new System.InvalidOperationException();
         }

         // Unlike the future collection, this passes the activity id, so the new row matches this
         // collection's APP_ID filter. The returned id is then loaded into a full objective.
         var objective = new CurrentObjective(this._objectiveRepository.AddObjective(this._customer,
            this._currentActivity, description, this._currentActivity.GetActivityInternalId()), _customer, _currentActivity);

         // The new objective goes at the front, consistent with the newest-first ordering set in
         // the constructor.
         this.InsertItem(objective, 0);

         return objective;
      }

      internal IEnumerable<int> LoadItems(ObjectiveCollectionFilterBuilder filterBuilder)
      {
         return base.LoadItems(filterBuilder);
      }

      /// <summary>
      /// The base collection calls this for each key it needs. Every call builds a new objective
      /// that reads its own row from the database.
      /// </summary>
      protected override CurrentObjective Load(int primaryKey)
      {
         return new CurrentObjective(primaryKey, this._customer, this._currentActivity);
      }
      #endregion
   }
}
