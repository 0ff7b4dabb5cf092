/*
 * Represents one trip of a user, with the checks and state changes for starting and ending it. A
 * trip is either created fresh for a user or loaded by internal id from the Trip table. Setting
 * Start or End recomputes Status. StartTrip and EndTrip first run StartCheck or EndCheck, which
 * gather results from repositories, collections and the current time, and they throw
 * InvalidOperationException when the check fails. Otherwise they stamp the current time and
 * persist through the lazily created TripRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Cars.Repository;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.WorkingDay
{
    public class Trip
    {
        /// <summary>
        /// Column aliases match the names FillFieldsFromDataReader reads.
        /// </summary>
        private const string TripStatement = @"
         select Trip.TRIP_ID as TripInternalId,
                Trip.TRIP_RealID as Id,
                Trip.TRIP_Number as Number,
                Trip.TRIP_Start as Start,
                Trip.TRIP_End as End,
                Trip.TRIP_TReserved as TextField, 
                Trip.TRIP_LReserved as IntegerField,
                Trip.TRIP_NReserved as DecimalField,
                Trip.USR_ID as UserID                
           from Trip
          where Trip.TRIP_ID = @trip_id";
        private const string CheckTripStatement = @"
         select 1
           from Trip
          where Trip.TRIP_ID = @trip_id";

        private DateTime? _start;
        public string Id { get; internal set; }
        public int? TripInternalId { get; internal set; }
        /// <summary>
        /// Lazy, so a loaded trip fetches its user only when User is first read. It is set to null
        /// when the loaded row has no user id.
        /// </summary>
        private Lazy<User> _user;
        public User User { get { return _user.Value; } }
        public string Number { get; private set; }
        public DateTime? Start
        {
            get { return _start; }
            // Every write to Start or End re-derives Status through UpdateStatus, including the
            // writes made while loading from the database.
            internal set 
            { 
                _start = value;
                UpdateStatus();
            }
        }
        private DateTime? _end;
        public DateTime? End
        {
            get { return _end; }
            internal set 
            { 
                _end = value;
                UpdateStatus();
            }
        }
        public string TextField { get; set; }
        public int? IntegerField { get; set; }
        public decimal? DecimalField { get; set; }
        public TripStatus Status { get; internal set; }

        internal Lazy<TripRepository> TripRepository { get; set; }

        /// <summary>
        /// For a trip not yet stored. Start and End are never assigned here, so UpdateStatus has
        /// not run and Status holds the enum's default value.
        /// </summary>
        internal Trip(User user)
        {
            _user = new Lazy<User>(() => user);
            TripRepository = new Lazy<TripRepository>(() => new TripRepository());
        }

        /// <summary>
        /// Throws RecordNotFoundException when no row has this internal id.
        /// </summary>
        internal Trip(int tripInternalId)
        {
            using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(TripStatement, true, new DbIntParameter("trip_id", tripInternalId)))
            {
                if (dataReader == null)
                    throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReader);
            }
            TripRepository = new Lazy<TripRepository>(() => new TripRepository());
        }

        /// <summary>
        /// Start and the generated Number are set on this object before the repository persists it
        /// together with the application type.
        /// </summary>
        public void StartTrip(string applicationType)
        {
            TripStartCheckResult startTripResult = StartCheck();

            if (startTripResult.IsEverythingOk)
            {
                Start = CurrentDateTime.Instance.Get();
                TripIdGenerator tripIdGenerator = new TripIdGenerator();
                Number = tripIdGenerator.GenerateTripId(User);
                TripRepository.Value.StartTrip(this, User, applicationType);
            }
            else
            {
                throw new InvalidOperationException("Can not start trip !");
            }
        }

        /// <summary>
        /// Only after a successful end are the user's open non-activity monitoring answers finished
        /// as well.
        /// </summary>
        public void EndTrip(string applicationType)
        {
            var endTripResult = EndCheck();
            if (endTripResult.IsEverythingOk)
            {
                End = CurrentDateTime.Instance.Get();
                TripRepository.Value.EndTrip(this, User, applicationType);

                MonitoringRepository monitoringRepository = new MonitoringRepository();
                monitoringRepository.FinishNonActivityMonitoringAnswers(User);
            }
            else
            {
                throw new InvalidOperationException("Can not end trip !");
            }
        }

        /// <summary>
        /// Every flag is computed independently, so all checks, including their database queries,
        /// run even when an earlier one already fails. StartTrip relies on the result's
        /// IsEverythingOk.
        /// </summary>
        public TripStartCheckResult StartCheck()
        {
            var presenter = new TripPresenter();

            var inProgressDriversLogIsMandatory = false;
            // Only in Mandatory drivers' log mode does a missing in-progress drivers' log at the
            // current time set the flag. In other modes it stays false.
            if (User.Configuration.DriversLogManagementType.Equals(DriversLogManagementType.Mandatory))
            {
                var driversLogValidationRepository = new DriversLogValidationRepository();
                inProgressDriversLogIsMandatory = !driversLogValidationRepository.ExistsDriversLogInProgress(User, CurrentDateTime.Instance.Get());
            }

            return new TripStartCheckResult
            {
                TripHasBeenStartedAlready = (Status != TripStatus.NotStarted),
                AnotherTripIsAlreadyRunning = (presenter.GetActualRunningTrip(User) != null),
                InProgressDriversLogIsMandatory = inProgressDriversLogIsMandatory,
                TripStartIsNotAllowedForCurrentDay = !GetTripCanBeStartedCurrentDay(),
                NextTripIsNotAllowedForCurrentDay = !IsNextTripAllowedForCurrentDay()
            };
        }

        /// <summary>
        /// Form and task checks run only for a running trip, and activity checks only for a trip
        /// with an internal id. In the other cases empty lists or empty collections are returned.
        /// The in-progress drivers' log is looked up every time.
        /// </summary>
        public TripEndCheckResult EndCheck()
        {
            var endCheckResult = new TripEndCheckResult()
            {
                IsTripRunning = (Status == TripStatus.Running)
            };
            endCheckResult.MandatoryFormsNotFilled = (Status == TripStatus.Running ? HasSomeFormsMandatoryForDayNotFilled() : new List<FormDefinition>());
            endCheckResult.MandatoryTasksNotFilled = (Status == TripStatus.Running ? HasSomeTasksMandatoryForDayNotFilled() : new List<Tasks.Task>());
            endCheckResult.InProgressActivities = TripInternalId.HasValue ? GetTripActivities(new List<ActivityStatus> { ActivityStatus.InProgress }) : new ActivityCollection(User);
            endCheckResult.OpenedActivities = TripInternalId.HasValue ? GetTripActivities(new List<ActivityStatus> { ActivityStatus.Opened }) : new ActivityCollection(User);
            endCheckResult.InProgressDriversLog = GetInProgressDriversLog();
            return endCheckResult;
        }

        /// <summary>
        /// Clamps the repository total at zero, so a total of -12.50 is reported as 0.
        /// </summary>
        public decimal GetTotalNotDepositedValue()
        {
            var totalNotDepositedValue = TripRepository.Value.GetTotalNotDepositedValue(this);
            if (totalNotDepositedValue <= 0)
            {
                return decimal.Zero;
            }
            return totalNotDepositedValue;
        }

        internal static bool CheckIfExists(int tripInternalId)
        {
            using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(CheckTripStatement, true, new DbIntParameter("trip_id", tripInternalId)))
            {
                return (dataReader != null);
            }
        }

        /// <summary>
        /// No start means NotStarted, a start without an end means Running, and both set means
        /// Finished. An End without a Start still gives NotStarted.
        /// </summary>
        private void UpdateStatus()
        {
            if (!Start.HasValue)
            {
                Status = TripStatus.NotStarted;
                return;
            }
            if (!End.HasValue)
            {
                Status = TripStatus.Running;
                return;
            }
            Status = TripStatus.Finished;
        }

        /// <summary>
        /// Loads only customer activities of this trip that have one of the given statuses.
        /// </summary>
        private ActivityCollection GetTripActivities(List<ActivityStatus> statuses)
        {
            var activityCollection = new ActivityCollection(User);
            var activityCollectionFilterBuilder = new ActivityCollectionFilterBuilder();
            activityCollectionFilterBuilder.FilterActivitiesWhereTripIs(this);
            activityCollectionFilterBuilder.FilterActivitiesWithStatuses(statuses);
            activityCollectionFilterBuilder.FilterCustomerActivites();
            activityCollection.LoadItems(activityCollectionFilterBuilder);
            return activityCollection;
        }

        /// <summary>
        /// Returns enabled mandatory forms with no answer from this trip's user among the answers
        /// linked to this trip. The same answer filter builder is reused for each form's answer
        /// collection.
        /// </summary>
        private List<FormDefinition> HasSomeFormsMandatoryForDayNotFilled()
        {
            var listForms = new List<FormDefinition>();

            FormDefinitionCollection formDefinitionCollection = new FormDefinitionCollection(User);
            FormDefinitionCollectionFilterBuilder filterBuilder = new FormDefinitionCollectionFilterBuilder();
            filterBuilder.FilterOnlyMandatoryForms();
            filterBuilder.FilterOnlyEnabledForms();
            formDefinitionCollection.LoadItems(filterBuilder, new FormDefinitionSorting[] { });

            FormAnswerCollectionFilterBuilder answerCollectionFilterBuilder = new FormAnswerCollectionFilterBuilder();
            answerCollectionFilterBuilder.FilterAnswerByTrip(this);

            foreach (var formDefinition in formDefinitionCollection)
            {
                var formAnswerCollection = formDefinition.Answers;
                formAnswerCollection.LoadItems(answerCollectionFilterBuilder);

                // All is true for an empty answer list, so a form with no answers at all is
                // reported, as is one answered only by other users.
                if (formAnswerCollection.All(x => x.User.UserInternalId != User.UserInternalId))
                {
                    listForms.Add(formDefinition);
                }
            }

            return listForms;
        }

        /// <summary>
        /// Built from the user's tasks only; this trip is not part of the filter.
        /// </summary>
        private List<Tasks.Task> HasSomeTasksMandatoryForDayNotFilled()
        {
            TaskCollection tasks = new TaskCollection(User, false, true, true);
            TaskCollectionFilterBuilder filterBuilder = new TaskCollectionFilterBuilder();
            filterBuilder.FilterOnlyValidTasks(null);
            filterBuilder.FilterOnlyMandatoryTasks();
            filterBuilder.FilterOnlyEnabledTasks();
            filterBuilder.FilterOnlyNotCompletedTasks();
            filterBuilder.FilterOnlyNotRejectedTasks();
            filterBuilder.FilterOnlyWithEditableTaskLog();
            tasks.LoadItems(filterBuilder, new TaskSorting[] { });
            return tasks.ToList();
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // GetValueOrDefault turns a missing id into 0, while the other nullable columns keep
            // null. Start is set before End, so Status settles only after the End write.
            this.TripInternalId = dataReaderRow.GetIntValue("TripInternalId").GetValueOrDefault();
            this.Id = dataReaderRow.GetStringValue("Id", true);
            this.Number = dataReaderRow.GetStringValue("Number", true);
            this.Start = dataReaderRow.GetDateTimeValue("Start");
            this.End = dataReaderRow.GetDateTimeValue("End");
            this.TextField = dataReaderRow.GetStringValue("TextField", true);
            this.IntegerField = dataReaderRow.GetIntValue("IntegerField");
            this.DecimalField = dataReaderRow.GetDecimalValue("DecimalField");
            var userId = dataReaderRow.GetIntValue("UserID");
            _user = userId.HasValue ? new Lazy<User>(() => new User(userId.Value)) : null;
        }

        private InProgressDriversLog GetInProgressDriversLog()
        {
            DriversLogCollection driversLogCollection = new DriversLogCollection(User);
            DriversLogCollectionFilterBuilder filterBuilder = new DriversLogCollectionFilterBuilder();
            filterBuilder.FitlerInProgressDriversLog();
            driversLogCollection.LoadItems(filterBuilder);
            if (!driversLogCollection.Any())
            {
                return null;
            }
            // Only the first in-progress log is returned, cast to InProgressDriversLog. Null is
            // returned when there is none.
            return (InProgressDriversLog)driversLogCollection.First();
        }

        private bool GetTripCanBeStartedCurrentDay()
        {
            NonWorkingDaysRepository nonWorkingDaysRepository = new NonWorkingDaysRepository();
            // Applies both the weekend and the non-working-day rules to the current date.
            return nonWorkingDaysRepository.GetUserCanWorkOnDay(User, CurrentDateTime.Instance.Get(), true, true);
        }

        private bool IsNextTripAllowedForCurrentDay()
        {
            var nextTripAllowed = true;
            // Only in one-trip-per-day mode does a finished trip block another. For example, one
            // finished trip dated today gives a count of 1, and the next start is refused.
            if (User.Configuration.TripMode == TripMode.SingleDayOneTripPerDay)
            {
                var currentDateTime = CurrentDateTime.Instance.Get();
                nextTripAllowed = (TripRepository.Value.GetFinishedTripsCount(User, currentDateTime.Date) == 0);
            }
            return nextTripAllowed;
        }
    }
}
