/*
 * Presents a read-only view of an objective, with its activity and trip loaded lazily from ids
 * stored in the database. Description and Status can be set only through the IObjective interface.
 * The public properties read those values back through AsObjective. The copy methods create new
 * rows from the description and leave this objective unchanged.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Objectives.Repository;
using Ixritec.BusinessLayer.WorkingDay;
using System;

namespace Ixritec.BusinessLayer.Objectives
{
   public class HistoricalObjective : IObjective
   {
      #region Attributes
      private readonly ObjectiveRepository _objectiveRepository = new ObjectiveRepository();
      private readonly Customer _customer;
      private readonly CustomerActivity _currentActivity;

      private Lazy<Trip> _trip;

      /// <summary>
      /// Null when no activity id was stored. Otherwise a new CustomerActivity is built on the
      /// first read.
      /// </summary>
      private readonly Lazy<CustomerActivity> _activity;
      #endregion
      #region Constructors
      internal HistoricalObjective(int objectiveInternalId, Customer customer, CustomerActivity currentActivity)
      {
         this.ObjectiveInternalId = objectiveInternalId;
         this._customer = customer;
         this._currentActivity = currentActivity;

         var filledValuesFromDb = _objectiveRepository.FillObjective(this, objectiveInternalId);
         this.ObjectiveItemInternalId = filledValuesFromDb.ObjectiveItemInternalId;

         this._activity = new Lazy<CustomerActivity>(() =>
         {
            if (!filledValuesFromDb.ActivityInternalId.HasValue)
            {
               return null;
            }
            return new CustomerActivity(filledValuesFromDb.ActivityInternalId.Value);
         });

         this._trip = new Lazy<Trip>(() =>
         {
            if (!filledValuesFromDb.TripInternalId.HasValue)
            {
               return null;
            }
            if (Trip.CheckIfExists(filledValuesFromDb.TripInternalId.Value) == false)
            {
               return null;
            }
            return new Trip(filledValuesFromDb.TripInternalId.Value);
         });
      }
      #endregion

      #region Properties

      public int ObjectiveInternalId { get; private set; }

      /// <summary>
      /// Routed through AsObjective because the values live in the explicit interface
      /// implementations below.
      /// </summary>
      public string Description { get { return AsObjective.Description; } }
      public ObjectiveStatus Status { get { return AsObjective.Status; } }

      public Trip Trip
      {
         get
         {
            if (this._trip == null)
            {
               return null;
            }
            return this._trip.Value;
         }
      }

      /// <summary>
      /// Explicit implementations: callers holding a HistoricalObjective see only getters, while
      /// code using IObjective can set these values.
      /// </summary>
      string IObjective.Description { get; set; }
      ObjectiveStatus IObjective.Status { get; set; }

      internal int? ObjectiveItemInternalId { get; set; }

      public CustomerActivity Activity
      {
         get
         {
            return this._activity.Value;
         }
      }

      /// <summary>
      /// Returning this as IObjective is what gives the class access to its own explicit members.
      /// </summary>
      private IObjective AsObjective
      {
         get
         {
            return this;
         }
      }
      #endregion

      #region Methods
      /// <summary>
      /// Only the description is copied; status and trip are not passed. The new row is tied to the
      /// current activity, not to this objective's own activity. The result is not added to any
      /// collection here.
      /// </summary>
      public CurrentObjective CopyAsCurrent()
      {
         return new CurrentObjective(this._objectiveRepository.AddObjective(this._customer,
            this._currentActivity, this.Description, this._currentActivity.GetActivityInternalId()), this._customer, this._currentActivity);
      }

      /// <summary>
      /// Same copy, but without an activity id, so the result matches the future collection's
      /// filter.
      /// </summary>
      public FutureObjective CopyAsFuture()
      {
         return new FutureObjective(this._objectiveRepository.AddObjective(this._customer,
            this._currentActivity, this.Description), this._customer, this._currentActivity);
      }
      #endregion
   }
}
