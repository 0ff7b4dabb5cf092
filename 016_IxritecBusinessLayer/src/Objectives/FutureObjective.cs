/*
 * Represents an objective not yet tied to an activity, loaded from the repository by id and saved,
 * validated or deleted through it. Its trip is resolved lazily from the stored trip id. Unlike in
 * CurrentObjective, the trip does not change when Status is set. MarkAsCurrent attaches the row to
 * the current activity and returns a freshly loaded CurrentObjective. From then on, every method
 * of this instance throws InvalidOperationException.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Objectives.Repository;
using Ixritec.BusinessLayer.WorkingDay;
using System;

namespace Ixritec.BusinessLayer.Objectives
{
   public class FutureObjective : IObjective
   {
      #region Attributes
      private readonly ObjectiveRepository _objectiveRepository = new ObjectiveRepository();
      private readonly Customer _customer;
      private readonly CustomerActivity _currentActivity;
      /// <summary>
      /// Set once MarkAsCurrent succeeds and never reset, so this instance stays retired
      /// afterwards.
      /// </summary>
      private bool _markAsCurrent;

      private readonly Lazy<Trip> _trip;
      #endregion
      #region Constructors
      internal FutureObjective(int objectiveInternalId, Customer customer, CustomerActivity currentActivity)
      {
         this.ObjectiveInternalId = objectiveInternalId;
         this._customer = customer;
         this._currentActivity = currentActivity;

         var filledValuesFromDb = _objectiveRepository.FillObjective(this, objectiveInternalId);
         this.ObjectiveItemInternalId = filledValuesFromDb.ObjectiveItemInternalId;

         // Returns null when no trip id was stored or the stored trip no longer exists. The
         // existence check runs at the first read of Trip, not at construction.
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
      /// <summary>
      /// Changing this does not touch the trip, so Save writes the trip loaded from the database.
      /// </summary>
      public ObjectiveStatus Status { get; set; }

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
      public CurrentObjective MarkAsCurrent()
      {
         if (this._markAsCurrent)
         {
            throw new InvalidOperationException();
         }

         // The current activity's id is passed to attach the row. The flag is set only after the
         // repository call returns, so a failure leaves this instance usable.
         this._objectiveRepository.MarkFutureAsCurrent(this.ObjectiveInternalId, this._currentActivity.GetActivityInternalId());
         this._markAsCurrent = true;

         // The new object rereads the row, so unsaved edits to Description or Status on this
         // instance are not carried over.
         return new CurrentObjective(this.ObjectiveInternalId, this._customer, this._currentActivity);
      }

      public void Save()
      {
         if (this._markAsCurrent)
         {
            throw new InvalidOperationException();
         }

         // Only objectives that validate to IsValid are written.
         if (this.Validate() != ObjectiveValidationResult.IsValid)
         {
            throw new InvalidOperationException();
         }

         this._objectiveRepository.Save(this.ObjectiveInternalId, this.ObjectiveItemInternalId,
            this._customer, this._currentActivity, this, this.Trip);
      }

      public ObjectiveValidationResult Validate()
      {
         if (this._markAsCurrent)
         {
            throw new InvalidOperationException();
         }

         return this._objectiveRepository.GetObjectiveValidation(this);
      }

      public void Delete()
      {
         if (this._markAsCurrent)
         {
            throw new InvalidOperationException();
         }

         this._objectiveRepository.DeleteObjective(this.ObjectiveInternalId, this.ObjectiveItemInternalId);
      }
      #endregion
   }
}
