/*
 * Lets a user fill in a complete journey for a car and save it as a final drivers log. Every
 * editable property reads and writes a NewDriversLog supplied by the creator, so that log holds
 * all the state; only the car, the two location wrappers and the current expense presenter are
 * kept here. SetCarAsync resets the log to defaults for the chosen car, ValidateAsync turns
 * business-layer validation into journey validation results, and SaveAsync validates, saves and
 * raises JourneyAdded. Business-layer work runs through CustomTaskScheduler.Schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Expenses;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Cars;

namespace Ixritec.ApplicationLayer.Journeys
{
    public class NewJourney
    {
        /// <summary>
        /// Shared business object that every property setter writes into and that SaveAsync finally
        /// persists.
        /// </summary>
        private readonly NewDriversLog _newDriversLog;
        private Car _car;
        /// <summary>
        /// The wrapper is kept alongside the business-layer location so the getter can hand back
        /// the same ILocationInfo object that was set.
        /// </summary>
        private ILocationInfo _startLocation;
        private ILocationInfo _endLocation;
        /// <summary>
        /// Remembered so that SetCarAsync can clear the expenses of the presenter last handed out;
        /// stays null until GetExpensesAsync has run.
        /// </summary>
        private ExpenseListPresenter _actualExpenseListPresenter;

        internal NewJourney(NewDriversLog newDriversLog)
        {
            _newDriversLog = newDriversLog;
        }

        public event EventHandler AllValuesResetToDefaultValues;
        /// <summary>
        /// Internal so only code inside this assembly can react to a saved journey; it receives the
        /// Journey built from the saved log.
        /// </summary>
        internal event EventHandler<Journey> JourneyAdded;

        public DateTime? Date
        {
            get { return _newDriversLog.Date; }
            set { _newDriversLog.Date = value; }
        }

        public JourneyType Type
        {
            get { return (JourneyType)_newDriversLog.Type; }
            // Converts by numeric value, so JourneyType and DriversLogType must keep the same
            // underlying numbers.
            set { _newDriversLog.Type = (BusinessLayer.Cars.DriversLogType)value; }
        }

        public int? MileageAtStart
        {
            get { return _newDriversLog.MileageAtStart; }
            set { _newDriversLog.MileageAtStart = value; }
        }

        public int? MileageAtEnd
        {
            get { return _newDriversLog.MileageAtEnd; }
            set { _newDriversLog.MileageAtEnd = value; }
        }

        public string Note
        {
            get { return _newDriversLog.Note; }
            set { _newDriversLog.Note = value; }
        }

        public ILocationInfo StartLocation
        {
            get
            {
                return _startLocation;
            }
            // Only Customer and Text wrappers are mapped to their business-layer objects; null
            // clears the log's start location.
            set
            {
                _startLocation = value;
                if (_startLocation != null)
                {
                    switch (_startLocation.Type)
                    {
                        case LocationInfoType.Customer:
                            _newDriversLog.StartLocation = ((CustomerLocationInfo)_startLocation).BlLocationInfoCustomer;
                            break;
                        case LocationInfoType.Text:
                            _newDriversLog.StartLocation = ((TextLocationInfo)_startLocation).BlLocationInfoText;
                            break;
                    }
                }
                else
                {
                    _newDriversLog.StartLocation = null;
                }
            }
        }

        public ILocationInfo EndLocation
        {
            get
            {
                return _endLocation;
            }
            // Same mapping as StartLocation, applied to the log's end location.
            set
            {
                _endLocation = value;
                if (_endLocation != null)
                {
                    switch (_endLocation.Type)
                    {
                        case LocationInfoType.Customer:
                            _newDriversLog.EndLocation = ((CustomerLocationInfo)_endLocation).BlLocationInfoCustomer;
                            break;
                        case LocationInfoType.Text:
                            _newDriversLog.EndLocation = ((TextLocationInfo)_endLocation).BlLocationInfoText;
                            break;
                    }
                }
                else
                {
                    _newDriversLog.EndLocation = null;
                }
            }
        }

        /// <summary>
        /// The presenter receives a delegate instead of the list itself, so it always reads the
        /// log's current Expenses collection; the permission check result is passed as its admin
        /// flag.
        /// </summary>
        public async Task<ExpenseListPresenter> GetExpensesAsync()
        {
            bool userIsAdmin = await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewExpensesAsync();
            _actualExpenseListPresenter = new ExpenseListPresenter(() => _newDriversLog.Expenses, this, userIsAdmin);
            return _actualExpenseListPresenter;
        }

        public Car GetCar()
        {
            return _car;
        }

        /// <summary>
        /// Resets the form for a newly chosen car: date becomes today, type Business, and end
        /// mileage, end location and note are cleared. With a car, start mileage and start location
        /// are loaded from the business layer; with null, they and the log's car are cleared.
        /// Expenses are removed only if a presenter was created earlier, and
        /// AllValuesResetToDefaultValues is raised last so listeners see the finished defaults.
        /// </summary>
        public async Task SetCarAsync(Car car)
        {
            _car = car;
            Date = CurrentDateTime.Instance.Get().Date;
            Type = JourneyType.Business;
            MileageAtEnd = null;
            // Assignment goes through the property setter, which also clears the log's end
            // location.
            EndLocation = null;
            Note = null;

            if (_car != null)
            {
                _newDriversLog.Car = _car.BlCar;
                await CustomTaskScheduler.Schedule(() =>
                {
                    // The user's car list is reloaded so that the mileage reflects the stored
                    // state; a car with no current mileage falls back to its initial mileage.
                    var blCars = ApplicationSessionContext.Instance.CurrentUser.BlUser.Cars;
                    blCars.LoadItems();
                    var blCar = blCars.GetCar(_car.BlCar.CarInternalId);
                    MileageAtStart = blCar.CurrentMileage ?? blCar.InitialMileage;

                    var lastJourney = _car.BlCar.DriversLogs;
                    var lastJourneyFilter = new DriversLogCollectionFilterBuilder();
                    // Only final logs are loaded, and the first item the filtered load returns
                    // supplies the new start location.
                    lastJourneyFilter.FitlerFinalDriversLogs();
                    lastJourney.LoadItems(lastJourneyFilter);

                    if (lastJourney.FirstOrDefault() is FinalDriversLog lastJourneyLogItem && lastJourneyLogItem.EndLocation != null)
                    {
                        switch (lastJourneyLogItem.EndLocation.Type)
                        {
                            case BusinessLayer.Cars.LocationInfoType.Customer:
                                StartLocation = new CustomerLocationInfo((LocationInfoCustomer)lastJourneyLogItem.EndLocation);
                                break;

                            case BusinessLayer.Cars.LocationInfoType.Text:
                                StartLocation = new TextLocationInfo((LocationInfoText)lastJourneyLogItem.EndLocation);
                                break;
                        }
                    }
                    else
                    {
                        // With no final log, or one without an end location, the journey starts at
                        // the car's depot as a text location.
                        StartLocation = new TextLocationInfo(_car.Depot);
                    }
                });
            }
            else
            {
                _newDriversLog.Car = null;
                MileageAtStart = null;
                StartLocation = null;
            }

            if (_actualExpenseListPresenter != null)
            {
                await _actualExpenseListPresenter.RemoveAllExpensesAsync();
            }

            RaiseAllValuesResetToDefaultValuesEvent();
        }

        /// <summary>
        /// Collects all failures into one list instead of stopping at the first one. Severities
        /// from the business layer are kept, except for missing mandatory fields, which are
        /// expanded into one Error per empty value checked here. Location and distance checks run
        /// in the same scheduled block so the result is complete when returned.
        /// </summary>
        public async Task<JourneyValidation> ValidateAsync()
        {
            List<JourneyValidationResult> journeyValidationResults = new List<JourneyValidationResult>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var validation = _newDriversLog.ValidateAsFinal();

                foreach (var failedValidation in validation.FailedValidations)
                {
                    ValidationResultType validationResultType = ValidationResultType.Error;
                    if (failedValidation.Type == BusinessLayer.Infrastructure.ValidationResultType.Warning)
                    {
                        validationResultType = ValidationResultType.Warning;
                    }

                    switch (failedValidation.Identification)
                    {
                        // The business layer reports missing fields as a single failure, so the
                        // car, date and both mileages are inspected here to name each empty one.
                        case DriversLogValidationFailure.MandatoryFieldHasNoValue:

                            if (_car == null)
                            {
                                journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.CarMustNotBeEmpty));
                            }
                            if (Date == null)
                            {
                                journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.DateMustNotBeEmpty));
                            }
                            if (MileageAtStart == null)
                            {
                                journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.MileageAtStartMustNotBeEmpty));
                            }
                            if (MileageAtEnd == null)
                            {
                                journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.MileageAtEndMustNotBeEmpty));
                            }
                            break;

                        case DriversLogValidationFailure.AnotherDriversLogIsInProgress:
                            journeyValidationResults.Add(new JourneyValidationResult(validationResultType, JourneyValidationFailure.AnotherJourneyIsInProgress));
                            break;

                        case DriversLogValidationFailure.MileageAtEndIsLessAsMileageAtStart:
                            journeyValidationResults.Add(new JourneyValidationResult(validationResultType, JourneyValidationFailure.MileageAtEndIsLessAsMileageAtStart));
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

                // A text location whose text is null or empty counts as missing, just like a null
                // location.
                if (_startLocation == null || (_startLocation.Type == LocationInfoType.Text && string.IsNullOrEmpty(((TextLocationInfo)_startLocation).Text)))
                {
                    journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.StartLocationMustNotBeEmpty));
                }

                if (_endLocation == null || (_endLocation.Type == LocationInfoType.Text && string.IsNullOrEmpty(((TextLocationInfo)_endLocation).Text)))
                {
                    journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Error, JourneyValidationFailure.EndLocationMustNotBeEmpty));
                }

                if (_car != null)
                {
                    var lastJourneysInTheMonth = _car.BlCar.DriversLogs;
                    var lastJourneysInTheMonthFilter = new DriversLogCollectionFilterBuilder();
                    lastJourneysInTheMonthFilter.FitlerDriversLogsCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    lastJourneysInTheMonthFilter.FitlerFinalDriversLogs();
                    lastJourneysInTheMonth.LoadItems(lastJourneysInTheMonthFilter);
                    // The distance check needs at least five final logs created by the current
                    // user for this car. Example: five logs totalling 500 give an average of 100
                    // and a threshold of 200, so a journey from 1000 to 1250 (distance 250) adds a
                    // HighDistance warning. A missing mileage counts as 0.
                    if (lastJourneysInTheMonth.Count >= 5)
                    {
                        int actualDistance = (MileageAtEnd ?? 0) - (MileageAtStart ?? 0);
                        decimal averageDistance = lastJourneysInTheMonth.Sum(x => ((FinalDriversLog)x).MileageAtEnd - ((FinalDriversLog)x).MileageAtStart);
                        decimal minimumDistanceNeededForWarning = 2 * (averageDistance / lastJourneysInTheMonth.Count);
                        if (actualDistance > minimumDistanceNeededForWarning)
                        {
                            journeyValidationResults.Add(new JourneyValidationResult(ValidationResultType.Warning, JourneyValidationFailure.HighDistance));
                        }
                    }
                }
            });

            return new JourneyValidation(journeyValidationResults);
        }

        /// <summary>
        /// Validation runs again here, so calling SaveAsync without ValidateAsync first is still
        /// checked; when validation.Result is false nothing is saved and InvalidOperationException
        /// is thrown.
        /// </summary>
        public async Task SaveAsync()
        {
            Journey journy = null;
            var validation = await ValidateAsync();
            if (!validation.Result)
            {
                throw new InvalidOperationException("Can not save !");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                var savedJourney = _newDriversLog.SaveAsFinal();
                // The variable is assigned inside the scheduled action and read only after the
                // await, so the event gets the saved journey.
                journy = new Journey(savedJourney);
            });

            RaiseJourneyAddedEvent(journy);
        }


        /// <summary>
        /// The null check skips raising when no handler is subscribed.
        /// </summary>
        private void RaiseAllValuesResetToDefaultValuesEvent()
        {
            if (AllValuesResetToDefaultValues != null)
            {
                AllValuesResetToDefaultValues.Invoke(this, EventArgs.Empty);
            }
        }

        private void RaiseJourneyAddedEvent(Journey journey)
        {
            if (JourneyAdded != null)
            {
                JourneyAdded.Invoke(this, journey);
            }
        }
    }
}
