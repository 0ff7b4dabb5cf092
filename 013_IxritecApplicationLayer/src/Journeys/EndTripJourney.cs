/*
 * Wraps a running drivers log so a journey can be finished: the setters write the end mileage, end
 * location and note straight onto the shared in-progress log. ValidateAsync runs the business
 * layer's final-log validation on CustomTaskScheduler and turns its failures into journey
 * validation results. It also adds its own checks for an empty end location and for an unusually
 * long distance. SaveAsync needs that validation to pass, then stores the log as final and raises
 * JourneySaved, so callers should set the end values before saving.
 */
namespace Ixritec.ApplicationLayer.Journeys {
    using System;
    using System.Linq;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Expenses;
    using Ixritec.ApplicationLayer.Infrastructure;
    using Ixritec.ApplicationLayer.WorkingDay;
    using Ixritec.BusinessLayer.Cars;

    /// <summary>
    ///     Represents a journey which is in progress.
    /// </summary>
    public class EndTripJourney : TripJourney
    {
        /// <summary>
        /// The same log object is also given to the base class, so changes made here are visible
        /// through the base members.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Cars.InProgressDriversLog _inProgressDriversLog;

        internal EndTripJourney(InProgressDriversLog inProgressDriversLog) : base(inProgressDriversLog)
        {
            _inProgressDriversLog = inProgressDriversLog;
        }

        internal event EventHandler JourneySaved;

        /// <summary>
        ///     Gets the status of the current journey.
        /// </summary>
        public override TripStatus TripStatus => TripStatus.Running;

        /// <summary>
        ///     Sets the mileage at the end of the journey.
        /// </summary>
        /// <param name="mileage">The mileage at the end of the journey represented as integer.</param>
        public void SetMileageAtEnd(int mileage)
        {
            _inProgressDriversLog.MileageAtEnd = mileage;
        }

        /// <summary>
        ///     Sets the end location of the journey.
        /// </summary>
        /// <param name="location">The location where the journey has ended.</param>
        public void SetEndLocation(ILocationInfo location)
        {
            if (location != null)
            {
                // Only customer and text locations are copied to the log; any other location type
                // leaves the previous end location unchanged.
                switch (location.Type)
                {
                    case LocationInfoType.Customer:
                        _inProgressDriversLog.EndLocation = ((CustomerLocationInfo) location).BlLocationInfoCustomer;
                        break;
                    case LocationInfoType.Text:
                        _inProgressDriversLog.EndLocation = ((TextLocationInfo) location).BlLocationInfoText;
                        break;
                }
            }
            else
            {
                // A null location clears the end location, and ValidateAsync then reports it as
                // missing.
                _inProgressDriversLog.EndLocation = null;
            }
        }

        /// <summary>
        ///     Sets a note.
        /// </summary>
        /// <param name="note">The note which shall be set.</param>
        public void SetNote(string note)
        {
            _inProgressDriversLog.Note = note;
        }

        /// <summary>
        ///     Gets the list of expenses.
        /// </summary>
        /// <returns>The list of expenses.</returns>
        public async System.Threading.Tasks.Task<ExpenseListPresenter> GetExpensesAsync()
        {
            var viewExpenses = await ApplicationSessionContext.Instance.CurrentUser.Permissions
                .HasPermissionToViewExpensesAsync();
            // A delegate is passed rather than the collection, so the presenter reads the log's
            // current Expenses each time it calls it.
            return new ExpenseListPresenter(() => _inProgressDriversLog.Expenses, this, viewExpenses);
        }

        internal async System.Threading.Tasks.Task<JourneyValidation> ValidateAsync()
        {
            var journeyValidationResults = new System.Collections.Generic.List<JourneyValidationResult>();

            // The result list is filled inside the scheduled delegate and is only read after the
            // await completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                var valid = _inProgressDriversLog.ValidateAsFinal();
                foreach (var driversLogValidationResult in valid.FailedValidations)
                {
                    // Any business-layer result type other than Warning is reported as Error.
                    var validationResultType = ValidationResultType.Error;
                    if (driversLogValidationResult.Type == Ixritec.BusinessLayer.Infrastructure.ValidationResultType.Warning)
                    {
                        validationResultType = ValidationResultType.Warning;
                    }

                    switch (driversLogValidationResult.Identification)
                    {
                        // Only a missing end mileage is reported for this failure, always as
                        // Error; other empty mandatory fields add nothing here.
                        case DriversLogValidationFailure.MandatoryFieldHasNoValue:
                            if (!_inProgressDriversLog.MileageAtEnd.HasValue)
                            {
                                journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error,
                                    JourneyValidationFailure.MileageAtEndMustNotBeEmpty));
                            }
                            break;
                        case DriversLogValidationFailure.AnotherDriversLogIsInProgress:
                            journeyValidationResults.Add(new JourneyValidationResult(
                                validationResultType,
                                JourneyValidationFailure.AnotherJourneyIsInProgress));
                            
                            break;
                        case DriversLogValidationFailure.MileageAtEndIsLessAsMileageAtStart:
                            
                            journeyValidationResults.Add(new JourneyValidationResult(
                                validationResultType,
                                JourneyValidationFailure.MileageAtEndIsLessAsMileageAtStart));
                            break;
                        case DriversLogValidationFailure.OneOrMoreExpenseValidationsFailed:
                            journeyValidationResults.Add(new JourneyValidationResult(validationResultType,
                                JourneyValidationFailure.OneOrMoreExpenseValidationsFailed));
                            break;
                    }
                }
                
                
                // Customer locations always pass, but a text location with null or empty text
                // counts as missing, just like no location.
                if (_inProgressDriversLog.EndLocation == null ||
                    (_inProgressDriversLog.EndLocation.Type == Ixritec.BusinessLayer.Cars.LocationInfoType.Text &&
                     string.IsNullOrEmpty(((LocationInfoText) _inProgressDriversLog.EndLocation).Text)))
                {
                    journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error,
                        JourneyValidationFailure.EndLocationMustNotBeEmpty));
                }

                if (_inProgressDriversLog.Car != null)
                {
                    var carDriversLogs = _inProgressDriversLog.Car.DriversLogs;
                    var filterBuilder = new DriversLogCollectionFilterBuilder();
                    filterBuilder.FitlerDriversLogsCreatedByUser(ApplicationSessionContext.Instance.CurrentUser
                        .BlUser);
                    filterBuilder.FitlerFinalDriversLogs();
                    carDriversLogs.LoadItems(filterBuilder);
                    // The count covers only final logs of this car that were created by the
                    // current user, so other drivers' trips do not affect the average.
                    decimal drivingLogsCount = carDriversLogs.Count;
                    // With fewer than five earlier trips there is too little history, and no
                    // distance warning is produced.
                    if (drivingLogsCount >= 5)
                    {
                        // A missing start or end mileage counts as zero, so an unset end mileage
                        // gives a negative or zero ride and no warning.
                        var currRide = (MileageAtEnd ?? 0) - (MileageAtStart ?? 0);
                        decimal rideAverageDistance =
                            carDriversLogs.Sum(x => ((FinalDriversLog) x).MileageAtEnd -
                                                    ((FinalDriversLog) x).MileageAtStart);
                        var avgDouble = rideAverageDistance / drivingLogsCount;
                        // Example: five trips totalling 500 km give an average of 100 and a limit
                        // of 200, so a 250 km ride adds a HighDistance warning, while exactly 200
                        // does not.
                        var max = 2 * avgDouble;
                        if (currRide > max)
                        {
                            journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Warning,
                                JourneyValidationFailure.HighDistance));
                        }
                    }
                }
            });
            return new JourneyValidation(journeyValidationResults);
        }

        internal async System.Threading.Tasks.Task SaveAsync()
        {
            // Validation runs again here, so a caller cannot save a log that has changed since it
            // was last validated.
            if (!(await ValidateAsync()).Result)
            {
                throw new InvalidOperationException("Can not save !");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                _inProgressDriversLog.SaveAsFinal();
            });

            // The event is raised only after the scheduled save has been awaited.
            OnJourneySaved();
        }

        /// <summary>
        /// Raises JourneySave event
        /// </summary>
        protected virtual void OnJourneySaved()
        {
            // The null-conditional call makes raising the event a no-op when nothing has
            // subscribed.
            JourneySaved?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
