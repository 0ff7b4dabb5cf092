/*
 * Prepares the start of a trip: the user picks a car, type, start mileage and start location, and
 * the trip is saved as an in-progress drivers log. All values are written directly into the
 * NewDriversLog that the base class also reads, so TripJourney's getters reflect each change at
 * once. SetCarAsync fills defaults from the business layer, ValidateAsync checks only the fields
 * an in-progress log needs, and SaveAsync validates before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Cars;

namespace Ixritec.ApplicationLayer.Journeys
{
    public class StartTripJourney : TripJourney
    {
        /// <summary>
        /// The same instance passed to the base constructor, kept here because the base field is
        /// private.
        /// </summary>
        private readonly NewDriversLog _newDriversLog;

        internal StartTripJourney(NewDriversLog newDriversLog) : base(newDriversLog)
        {
            _newDriversLog = newDriversLog;
        }

        public event EventHandler AllValuesResetToDefaultValues;

        /// <summary>
        /// Always NotStarted, since this object represents a trip before it has been saved.
        /// </summary>
        public override TripStatus TripStatus
        {
            get { return TripStatus.NotStarted; }
        }

        /// <summary>
        /// Resets the log to defaults for the chosen car: today's date, Business type, and no end
        /// mileage, end location or note. Unlike NewJourney, it keeps no car field of its own and
        /// clears no expenses. AllValuesResetToDefaultValues is raised after the scheduled loading
        /// has finished.
        /// </summary>
        public async Task SetCarAsync(Car car)
        {
            _newDriversLog.Date = CurrentDateTime.Instance.Get().Date;
            _newDriversLog.Type = DriversLogType.Business;
            _newDriversLog.MileageAtEnd = null;
            _newDriversLog.EndLocation = null;
            _newDriversLog.Note = null;

            if (car != null)
            {
                _newDriversLog.Car = car.BlCar;
                await CustomTaskScheduler.Schedule(() =>
                {
                    var blCars = ApplicationSessionContext.Instance.CurrentUser.BlUser.Cars;
                    blCars.LoadItems();
                    var blCar = blCars.GetCar(car.BlCar.CarInternalId);
                    // Cars are reloaded for the current user so start mileage comes from the
                    // stored current mileage, or the initial mileage when none is set.
                    _newDriversLog.MileageAtStart = blCar.CurrentMileage ?? blCar.InitialMileage;

                    var driversLog = car.BlCar.DriversLogs;
                    var driversLogFilter = new DriversLogCollectionFilterBuilder();
                    driversLogFilter.FitlerFinalDriversLogs();
                    driversLog.LoadItems(driversLogFilter);

                    if (driversLog.FirstOrDefault() is FinalDriversLog lastJourneyLogItem)
                    {
                        // The end location of the first final log returned is copied as is, so it
                        // may be null when that log has none.
                        _newDriversLog.StartLocation = lastJourneyLogItem.EndLocation;
                    }
                    else
                    {
                        // With no final log at all, the car's depot becomes a text start location.
                        _newDriversLog.StartLocation = new LocationInfoText(car.Depot);
                    }
                });
            }
            else
            {
                _newDriversLog.Car = null;
                _newDriversLog.MileageAtStart = null;
                _newDriversLog.StartLocation = null;
            }

            RaiseAllValuesResetToDefaultValuesEvent();
        }

        public void SetType(JourneyType type)
        {
            // Numeric cast between the two enums, so their underlying values must match.
            _newDriversLog.Type = (BusinessLayer.Cars.DriversLogType)type;
        }

        public void SetMileageAtStart(int mileage)
        {
            _newDriversLog.MileageAtStart = mileage;
        }

        /// <summary>
        /// Unwraps Customer and Text wrappers into their business-layer objects; null clears the
        /// start location.
        /// </summary>
        public void SetStartLocation(ILocationInfo location)
        {
            if (location != null)
            {
                switch (location.Type)
                {
                    case LocationInfoType.Customer:
                        _newDriversLog.StartLocation = ((CustomerLocationInfo)location).BlLocationInfoCustomer;
                        break;
                    case LocationInfoType.Text:
                        _newDriversLog.StartLocation = ((TextLocationInfo)location).BlLocationInfoText;
                        break;
                }
            }
            else
            {
                _newDriversLog.StartLocation = null;
            }
        }

        /// <summary>
        /// Uses in-progress validation, so end mileage and end location are not required. Missing
        /// mandatory fields are expanded into separate Errors for car, date and start mileage, and
        /// the other failures keep the severity reported by the business layer.
        /// </summary>
        internal async Task<JourneyValidation> ValidateAsync()
        {
            List<JourneyValidationResult> journeyValidationResults = new List<JourneyValidationResult>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var validation = _newDriversLog.ValidateAsInProgress();

                foreach (var failedValidation in validation.FailedValidations)
                {
                    ValidationResultType validationResultType = ValidationResultType.Error;
                    if (failedValidation.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning)
                    {
                        validationResultType = ValidationResultType.Warning;
                    }

                    switch (failedValidation.Identification)
                    {
                        case DriversLogValidationFailure.MandatoryFieldHasNoValue:

                            if (_newDriversLog.Car == null)
                            {
                                journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.CarMustNotBeEmpty));
                            }
                            if (_newDriversLog.Date == null)
                            {
                                journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.DateMustNotBeEmpty));
                            }
                            if (_newDriversLog.MileageAtStart == null)
                            {
                                journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.MileageAtStartMustNotBeEmpty));
                            }
                            break;

                        case DriversLogValidationFailure.AnotherDriversLogIsInProgress:
                            journeyValidationResults.Add(new JourneyValidationResult(validationResultType, JourneyValidationFailure.AnotherJourneyIsInProgress));
                            break;

                        case DriversLogValidationFailure.MileageAtStartIsLessAsLastDriversLogMileageAtEnd:
                            journeyValidationResults.Add(new JourneyValidationResult(validationResultType, JourneyValidationFailure.MileageAtStartIsLessAsLastJourneyMileageAtEnd));
                            break;

                        case DriversLogValidationFailure.DateIsLessAsLastDriversLogDate:
                            journeyValidationResults.Add(new JourneyValidationResult(validationResultType, JourneyValidationFailure.DateIsLessAsLastJourneyDate));
                            break;

                        case DriversLogValidationFailure.OneOrMoreExpenseValidationsFailed:
                            journeyValidationResults.Add(new JourneyValidationResult(validationResultType, JourneyValidationFailure.OneOrMoreExpenseValidationsFailed));
                            break;
                    }
                }

                // A text start location with null or empty text is reported as missing.
                if (_newDriversLog.StartLocation == null || (_newDriversLog.StartLocation.Type == BusinessLayer.Cars.LocationInfoType.Text && string.IsNullOrEmpty(((LocationInfoText)_newDriversLog.StartLocation).Text)))
                {
                    journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.StartLocationMustNotBeEmpty));
                }
            });

            return new JourneyValidation(journeyValidationResults);
        }

        /// <summary>
        /// Revalidates before saving and throws InvalidOperationException when validation.Result is
        /// false, so nothing is saved and no event is raised.
        /// </summary>
        internal async Task SaveAsync()
        {
            var validation = await ValidateAsync();
            if (!validation.Result)
            {
                throw new InvalidOperationException("Can not save !");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                _newDriversLog.SaveAsInProgress();
            });
        }


        private void RaiseAllValuesResetToDefaultValuesEvent()
        {
            if (AllValuesResetToDefaultValues != null)
            {
                AllValuesResetToDefaultValues.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
