namespace Ixritec.ApplicationLayer.Journeys
{
    using System;
    using Ixritec.ApplicationLayer.Expenses;
    using Ixritec.ApplicationLayer.Core.AyncSupport;
    using Ixritec.ApplicationLayer.Infrastructure;
    using Ixritec.ApplicationLayer.Users;
    using Ixritec.BusinessLayer.Cars;
    using Ixritec.BusinessLayer.Configurations;

    /// <summary>
    /// Represents a journey
    /// </summary>
    public class Journey
    {
        /// <summary>
        /// Exactly one of the two logs is set, depending on the constructor; every member relies on
        /// that and falls back to the in-progress log when no final log exists.
        /// </summary>
        private readonly InProgressDriversLog _inProgressDriversLog;
        private readonly FinalDriversLog _finalDriversLog;

        internal Journey(InProgressDriversLog driversLog)
        {
            _inProgressDriversLog = driversLog;
        }

        internal Journey(FinalDriversLog driversLog)
        {
            _finalDriversLog = driversLog;
        }

        internal event EventHandler JourneyRemoved;

        /// <summary>
        /// Gets whether the journey is running or stopped.
        /// </summary>
        public bool InProgress => _inProgressDriversLog != null;

        /// <summary>
        /// Gets the date of the journey.
        /// </summary>
        public DateTime Date => _finalDriversLog?.Date ?? _inProgressDriversLog.Date;

        /// <summary>
        /// Gets the type of the journey.
        /// </summary>
        public JourneyType Type => (JourneyType)(_finalDriversLog?.Type ?? _inProgressDriversLog.Type);

        /// <summary>
        /// Gets the mileage at the start of the journey.
        /// </summary>
        public int MileageAtStart => _finalDriversLog?.MileageAtStart ?? _inProgressDriversLog.MileageAtStart;

        /// <summary>
        /// Gets the mileage at the end of the journey.
        /// </summary>
        public int? MileageAtEnd => _finalDriversLog?.MileageAtEnd ?? _inProgressDriversLog.MileageAtEnd;

        /// <summary>
        /// Gets a note.
        /// </summary>
        public string Note => _finalDriversLog != null ? _finalDriversLog.Note : _inProgressDriversLog.Note;
        
        /// <summary>
        /// Two journeys are equal when their internal ids match, whether they wrap an in-progress
        /// or a final log.
        /// </summary>
        internal int DriversLogInternalId =>
            _finalDriversLog?.DriversLogInternalId ?? _inProgressDriversLog.DriversLogInternalId;

        /// <summary>
        ///     Gets the car which has been used for the journey.
        /// </summary>
        /// <returns>The car which has been used for the journey.</returns>
        public async System.Threading.Tasks.Task<Car> GetCarAsync()
        {
            Car car = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var blCar = _finalDriversLog != null ? _finalDriversLog.Car : _inProgressDriversLog.Car;
                if (blCar != null)
                {
                    // Null when the log has no car.
                    car = new Car(blCar);
                }
            });

            return car;
        }

        /// <summary>
        ///     Gets the user who has performed the journey.
        /// </summary>
        /// <returns>The user who has performed the journey.</returns>
        public async System.Threading.Tasks.Task<User> GetUserAsync()
        {
            User user = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var blUser = _finalDriversLog != null ? _finalDriversLog.User : _inProgressDriversLog.User;
                if (blUser != null)
                {
                    user = new User(blUser);
                }
            });

            return user;
        }

        /// <summary>
        ///     Gets the location where the journey has started.
        /// </summary>
        /// <returns>The location where the journey has started.</returns>
        public async System.Threading.Tasks.Task<ILocationInfo> GetStartLocationAsync()
        {
            ILocationInfo location = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var blLocation = _finalDriversLog != null ? _finalDriversLog.StartLocation : _inProgressDriversLog.StartLocation;
                if (blLocation != null)
                {
                    switch (blLocation.Type)
                    {
                        case Ixritec.BusinessLayer.Cars.LocationInfoType.Customer:
                            // Location types other than Customer and Text give a null result.
                            location = new CustomerLocationInfo((LocationInfoCustomer) blLocation);
                            break;
                        case Ixritec.BusinessLayer.Cars.LocationInfoType.Text:
                            location = new TextLocationInfo((LocationInfoText) blLocation);
                            break;
                    }
                }
            });

            return location;
        }

        /// <summary>
        ///     Gets the location where the journey has ended.
        /// </summary>
        /// <returns>The location where the journey has ended.</returns>
        public async System.Threading.Tasks.Task<ILocationInfo> GetEndLocationAsync()
        {
            ILocationInfo endLocation = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var blLocationInfo = _finalDriversLog != null ? _finalDriversLog.EndLocation : _inProgressDriversLog.EndLocation;
                if (blLocationInfo != null)
                {
                    switch (blLocationInfo.Type)
                    {
                        case Ixritec.BusinessLayer.Cars.LocationInfoType.Customer:
                            endLocation = new CustomerLocationInfo((LocationInfoCustomer) blLocationInfo);
                            break;
                        case Ixritec.BusinessLayer.Cars.LocationInfoType.Text:
                            endLocation = new TextLocationInfo((LocationInfoText) blLocationInfo);
                            break;
                    }
                }
            });

            return endLocation;
        }

        /// <summary>
        ///     Gets the list of expenses.
        /// </summary>
        /// <returns>The list of expenses.</returns>
        public async System.Threading.Tasks.Task<ExpenseListPresenter> GetExpensesAsync()
        {
            Func<BusinessLayer.Expenses.ExpenseCollection> expenseCollectionFunc = () => _finalDriversLog != null ? _finalDriversLog.Expenses : _inProgressDriversLog.Expenses; 
            
            var viewExpenses = await ApplicationSessionContext.Instance.CurrentUser.Permissions
                .HasPermissionToViewExpensesAsync();
            // The in-progress log is passed as the owner even for a finished journey, where it is
            // null.
            return new ExpenseListPresenter(expenseCollectionFunc, _inProgressDriversLog, viewExpenses);
        }
        
        /// <summary>
        ///     Checks if the journey can be deleted.
        /// </summary>
        /// <returns>True if the journey can be deleted.</returns>
        public async System.Threading.Tasks.Task<bool> CanDeleteAsync()
        {
            var valid = false;
            // When logging is mandatory, journeys are never deletable, whatever the log itself
            // allows.
            if (!await IsJourneyMandatoryAsync())
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // A running journey has no final log and so can never be deleted.
                    valid = _finalDriversLog?.CheckIfIsDeletable() ?? false;
                });
            }

            return valid;
        }

        /// <summary>
        ///     Deletes the current journey.
        /// </summary>
        public async System.Threading.Tasks.Task DeleteAsync()
        {
            // Checking again here lets the deletion fail with an exception instead of silently
            // doing nothing.
            if (!await CanDeleteAsync())
            {
                throw new InvalidOperationException("Can not delete !");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                _finalDriversLog?.Delete();
            });
            // Raised only after the deletion has been performed, so listeners can drop the journey
            // from their lists.
            RaiseJourneyRemovedEvent();
        }

        /// <summary>
        /// Checks the equality of the current object and <paramref name="obj"/>
        /// </summary>
        /// <param name="obj">The <see cref="object"/> which shall be checked.</param>
        /// <returns>True if the instances are equal, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            // GetHashCode is not overridden alongside this, so hashed collections may not treat
            // equal journeys as duplicates.
            var equals = false;
            if (obj is Journey journey)
            {
                equals = DriversLogInternalId == journey.DriversLogInternalId;
            }

            return equals;
        }
        
        private void RaiseJourneyRemovedEvent()
        {
            JourneyRemoved?.Invoke(this, EventArgs.Empty);
        }

        private async System.Threading.Tasks.Task<bool> IsJourneyMandatoryAsync()
        {
            var driversLogManagementType = await ApplicationSessionContext.Instance.CurrentUser.Configuration
                .GetDriversLogManagementTypeAsync();
            // Only MandatoryTracking counts as mandatory; every other management type allows
            // deletion.
            return driversLogManagementType.Equals(DriversLogManagementType.MandatoryTracking);
        }
    }
}
