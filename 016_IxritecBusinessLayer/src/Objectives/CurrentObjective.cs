/*
 * Represents an objective attached to the current activity. It is loaded from the repository by
 * its internal id and written back through the same repository. The constructor fills description
 * and status through FillObjective, then sets up a lazily resolved trip. Setting Status afterwards
 * swaps that trip for the user's running trip when the status is Completed, or for none otherwise.
 * MarkAsFuture moves the row to the future state and returns a fresh FutureObjective. After that,
 * every method of this instance throws InvalidOperationException, so callers must continue with
 * the returned object.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Objectives.Repository;
using Ixritec.BusinessLayer.WorkingDay;
using System;

namespace Ixritec.BusinessLayer.Objectives
{
   public class CurrentObjective : IObjective
   {
      #region Attributes
      private readonly ObjectiveRepository _objectiveRepository = new ObjectiveRepository();
      private readonly Customer _customer;
      private readonly CustomerActivity _currentActivity;
      private bool _markAsFuture;
      private ObjectiveStatus _status;
      /// <summary>
      /// SetTrip replaces this on every Status assignment. It is evaluated only on the first read
      /// of Trip, so the trip is looked up at that moment, not when it was assigned.
      /// </summary>
      private Lazy<Trip> _trip;
      #endregion
      #region Constructors
      internal CurrentObjective(int objectiveInternalId, Customer customer, CustomerActivity currentActivity)
      {
         this.ObjectiveInternalId = objectiveInternalId;
         this._customer = customer;
         this._currentActivity = currentActivity;

         var filledValuesFromDb = _objectiveRepository.FillObjective(this, objectiveInternalId);
         this.ObjectiveItemInternalId = filledValuesFromDb.ObjectiveItemInternalId;
         
         // This is assigned after FillObjective returns, so the stored trip id wins over any trip
         // that a Status change made during filling would have chosen. It yields null when no trip
         // id was stored or the stored trip no longer exists.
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

      [MandatoryField]
      public string Description { get; set; }
      public ObjectiveStatus Status
      {
         get
         {
            return _status;
         }
         set
         {
            _status = value;
            // Any assignment, even of the same value, discards the previous trip choice.
            SetTrip();
         }
      }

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

      internal int? ObjectiveItemInternalId { get; set; }

      #endregion

      #region Methods
      /// <summary>
      /// The flag is set only after the repository update returns, so a failing update leaves this
      /// instance usable. The returned object rereads the row, so unsaved edits on this instance
      /// are not carried over.
      /// </summary>
      public FutureObjective MarkAsFuture()
      {
         if (this._markAsFuture)
         {
            throw new InvalidOperationException();
         }

         this._objectiveRepository.MarkCurrentAsFuture(this.ObjectiveInternalId);
         this._markAsFuture = true;

         return new FutureObjective(this.ObjectiveInternalId, _customer, _currentActivity);
      }

      public void Save()
      {
         if (this._markAsFuture)
         {
            throw new InvalidOperationException();
         }

         // Save refuses anything that does not validate to IsValid instead of writing partial data.
         if (Validate() != ObjectiveValidationResult.IsValid)
         {
            throw new InvalidOperationException();
         }

         // Reading Trip here forces the lazy trip, so for a Completed objective the running trip
         // is fetched at save time.
         this._objectiveRepository.Save(this.ObjectiveInternalId, this.ObjectiveItemInternalId,
            this._customer, this._currentActivity, this, this.Trip);
      }

      public ObjectiveValidationResult Validate()
      {
         if (this._markAsFuture)
         {
            throw new InvalidOperationException();
         }

         return this._objectiveRepository.GetObjectiveValidation(this);
      }

      public void Delete()
      {
         if (this._markAsFuture)
         {
            throw new InvalidOperationException();
         }

         this._objectiveRepository.DeleteObjective(this.ObjectiveInternalId, this.ObjectiveItemInternalId);
      }

      /// <summary>
      /// For example, if Status is set to Completed and Save runs an hour later, the stored trip is
      /// whichever trip is running for the activity's user at that later moment.
      /// </summary>
      private void SetTrip()
      {
         if (this.Status == ObjectiveStatus.Completed)
         {
            var tripPresenter = new TripPresenter();

            this._trip = new Lazy<Trip>(() =>
            {
               return tripPresenter.GetActualRunningTrip(this._currentActivity.User);
            });
         }
         else
         {
            this._trip = new Lazy<Trip>(() =>
            {
               return null;
            });
         }
      }
      #endregion
   }
}
