/*
 * Groups a customer's current, historical and future objective collections for one activity. Each
 * collection is created lazily on the first property access and then reused, so its query runs
 * only if that list is actually used. All three share the customer and activity passed to the
 * constructor.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using System;

namespace Ixritec.BusinessLayer.Objectives
{
   public class CustomerObjectives
   {
      #region Attributes
      private readonly Lazy<CurrentObjectiveCollection> _currentObjectiveCollection;
      private readonly Lazy<HistoricalObjectiveCollection> _historicalObjectiveCollection;
      private readonly Lazy<FutureObjectiveCollection> _futureObjectiveCollection;
      #endregion
      #region Constructors
      internal CustomerObjectives(Customer customer, CustomerActivity currentActivity)
      {
         this._currentObjectiveCollection = new Lazy<CurrentObjectiveCollection>(delegate
         {
            return new CurrentObjectiveCollection(customer, currentActivity);
         });
         this._historicalObjectiveCollection = new Lazy<HistoricalObjectiveCollection>(delegate
         {
            return new HistoricalObjectiveCollection(customer, currentActivity);
         });
         this._futureObjectiveCollection = new Lazy<FutureObjectiveCollection>(delegate
         {
            return new FutureObjectiveCollection(customer, currentActivity);
         });
         // This is evaluated eagerly, unlike the collections, so the activity id is read once at
         // construction.
         CurrentActivityInternalId = currentActivity.GetActivityInternalId();
      }
      #endregion

      #region Properties
      public CurrentObjectiveCollection CurrentObjectives { get { return this._currentObjectiveCollection.Value; } }
      public HistoricalObjectiveCollection HistoricalObjectives { get { return this._historicalObjectiveCollection.Value; } }
      public FutureObjectiveCollection FutureObjectives { get { return this._futureObjectiveCollection.Value; } }
      #endregion
      #region Internal properties
      internal static int ObjectivesInternalType { get { return 4; } }
      internal int CurrentActivityInternalId { get; private set; }
      #endregion
   }
}
