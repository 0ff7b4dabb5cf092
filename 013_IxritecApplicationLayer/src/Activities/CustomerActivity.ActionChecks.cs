/*
 * Runs the pre-checks for a customer activity's lifecycle actions (confirm, delete, finish, pause
 * and start) and deletes its automatic tasks. Each Can…Async method collects failures in a list,
 * does its reads and checks on the business-layer wrapper inside a CustomTaskScheduler.Schedule
 * call, and wraps the list in a validation result object. The finish and start checks can take
 * unsaved editable data. They first capture the current editable data, apply the new data to the
 * wrapper, run the checks, and then apply the captured data back, so checks made in that window
 * see the pending edits. Async configuration, trip and permission lookups are awaited outside the
 * scheduled delegates, and their results are captured for use inside them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ActivityActionsValidations;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Planograms;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;
using Ixritec.BusinessLayer.Tasks;
using FormDefinition = Ixritec.ApplicationLayer.Forms.FormDefinition;
using TaskPriority = Ixritec.BusinessLayer.Tasks.TaskPriority;
using TripMode = Ixritec.ApplicationLayer.WorkingDay.TripMode;

namespace Ixritec.ApplicationLayer.Activities
{
    public partial class CustomerActivity : Activity
    {
        /// <summary>
        /// Loads the customer's tasks for the current user, narrows them with a filter built
        /// against this activity's business object, and calls Delete on each task that was loaded.
        /// </summary>
        private void DeleteAutomaticTasks()
        {
            var tasks = CustomerActivityBl.Customer.GetAllTasks(ApplicationSessionContext.Instance.CurrentUser.BlUser);

            var filterBuilder = new TaskCollectionFilterBuilder();
            filterBuilder.FilterOnlyAutomaticTasks(CustomerActivityBl);
            // Items are loaded through the filter before the loop, so only tasks that match the
            // automatic-task filter are deleted.
            tasks.LoadItems(filterBuilder);
            foreach (var task in tasks)
            {
                task.Delete();
            }
        }

        /// <summary>
        /// Activities already Confirmed or InProgress fail with WrongActivityStatus and skip
        /// business validation. Any other status is validated against a move to Confirmed, and the
        /// business failures are mapped. With no failures, the returned validation wraps an empty
        /// list.
        /// </summary>
        public async Task<ConfirmActivityValidation> CanConfirmActivityAsync()
        {
            var failedValidations = new List<ConfirmActivityValidationFailure>();

            // The list is filled inside the scheduled delegate and read only after this await,
            // once the delegate has run.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.Confirmed || CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.InProgress)
                {
                    failedValidations.Add(ConfirmActivityValidationFailure.WrongActivityStatus);
                }
                else
                {
                    var validationResult = CustomerActivityWrapper.Validate(BusinessLayer.Activities.ActivityStatus.Confirmed);
                    if (!validationResult.Result)
                    {
                        // Only the WrongActivityStatus and CannotRevertActivityDueToAlreadyExistingRelatedObjects business failures are
                        // mapped. Any other identification throws InvalidOperationException out of
                        // the scheduled work.
                        failedValidations.AddRange(validationResult.FailedValidations.Select(x =>
                                                                                            {
                                                                                                if (x.Identification == CustomerActivityValidationFailure.WrongActivityStatusOperation)
                                                                                                {
                                                                                                    return ConfirmActivityValidationFailure.WrongActivityStatus;
                                                                                                }

                                                                                                if (x.Identification == CustomerActivityValidationFailure.CannotRevertActivityDueToAlreadyExistingRelatedObjects)
                                                                                                {
                                                                                                    return ConfirmActivityValidationFailure.CannotRevertActivityDueToAlreadyExistingRelatedObjects;
                                                                                                }

                                                                                                throw new InvalidOperationException();
                                                                                            }));
                    }
                }
            });



            return new ConfirmActivityValidation(failedValidations);
        }

        /// <summary>
        /// Builds the delete check from two independent tests. The first requires the Scheduled
        /// status. The second refuses a local activity with no delete action, or any activity whose
        /// business object already has objects attached.
        /// </summary>
        public override async Task<DeleteActivityValidation> CanDeleteActivityAsync()
        {
            var faileActivityValidationFailures = new List<DeleteActivityValidationFailure>();

            if (Status != ActivityStatus.Scheduled)
            {
                faileActivityValidationFailures.Add(DeleteActivityValidationFailure.WrongActivityStatus);
            }
            // This test runs regardless of the status test, so a Confirmed local activity with no
            // delete action yields both WrongActivityStatus and
            // CannotDeleteActivityInCurrentContext.
            if (_deleteAction == null && IsFromLocalDatabase)
            {
                faileActivityValidationFailures.Add(DeleteActivityValidationFailure.CannotDeleteActivityInCurrentContext);
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // When there is no business object, this branch adds nothing, and only the
                    // status failure can apply.
                    if (_customerActivityBl != null)
                    {
                        if (_customerActivityBl.IsAnyObjectOnActivity())
                        {
                            faileActivityValidationFailures.Add(DeleteActivityValidationFailure.CannotDeleteActivityInCurrentContext);
                        }
                    }
                });

            }


            // The result is already complete; wrapping it in a finished task and awaiting it
            // simply returns it.
            return await System.Threading.Tasks.Task.FromResult(new DeleteActivityValidation(faileActivityValidationFailures));
        }

        /// <summary>
        /// Gathers finish failures and the outstanding items behind them. The only Error is
        /// unsubmitted digital merchandising answers; open orders, high-priority tasks,
        /// monitorings, forms, booking sheets and recommendation steps, and a non-empty basket give
        /// Warnings. Lists of mandatory and high-priority items are returned with the failures.
        /// </summary>
        public async Task<FinishActivityValidation> CanFinishActivityAsync(EditableCustomerActivityData editableActivityData = null,
                                                                           GeographicCoordinates currentPosition = null)
        {

            // Each list starts empty, so a check that is skipped, such as booking sheets without
            // permission, leaves an empty collection in the result.
            var failedValidations = new List<FinishActivityValidationResult>();
            var notCompletedHighPriorityTasks = new CollectionPresenter<ExecutionTask>(new List<ExecutionTask>());
            var notCompletedHighPriorityMonitorings = new List<MonitoringDefinition>();
            var notCompletedHighPriorityForms = new List<FormDefinition>();
            var notCompletedHighPriorityBookingSheets = new List<BookingSheetDefinition>();
            var notCompletedHighPriorityRecommendationsActivitySteps = new List<ActivityStepRelatedToRecommendation>();
            var notFilledMandatoryForms = new List<FormDefinition>();
            var notFilledMandatoryMonitorings = new List<MonitoringDefinition>();
            var notFilledMandatoryTasks = new List<ExecutionTask>();

            // customer is assigned inside the scheduled delegate below and is used later for
            // booking sheets, so it must be read only after that await.
            Customers.Customer customer = null;
            EditableCustomerActivityData previusEditableActivityData = null;
            // The current editable data is captured only when new data is passed, because only
            // then is the wrapper overwritten and in need of restoring.
            if (editableActivityData != null)
            {
                previusEditableActivityData = await GetEditableActivityDataAsync();
            }

            if (editableActivityData != null)
            {
                await TransferDataToBlActivityAsync(CustomerActivityWrapper, editableActivityData);
            }

            // Runs while the passed edits are applied, so the mandatory forms, monitorings and
            // tasks are judged against the pending data.
            await CustomTaskScheduler.Schedule(() =>
                                               {
                                                   customer = new Customers.Customer(CustomerActivityBl.Customer);

                                                   notFilledMandatoryForms = GetNotFilledMandatoryForms().Select(x => new FormDefinition(x)).ToList();
                                                   notFilledMandatoryMonitorings = GetNotFilledMandatoryMonitorings().Select(x => new MonitoringDefinition(x, CustomerActivityWrapper.Customer)).ToList();
                                                   notFilledMandatoryTasks = GetNotFilledMandatoryTasks();
                                               });

            // Restores the wrapper before the remaining checks. The digital merchandising answers
            // and all high-priority checks below therefore run against the restored data, not the
            // edits.
            if (previusEditableActivityData != null)
            {
                await TransferDataToBlActivityAsync(CustomerActivityWrapper, previusEditableActivityData);
            }

            var notSubmittedAnswers = new List<EditableMonitoringAnswer>();
            var answers = await GetCurrentMonitoringAnswersWithDigitalProcessStatusNotMarked();
            foreach (var editableMonitoringAnswer in answers)
            {
                // An answer counts as not submitted while it can still be submitted for digital
                // merchandising. Any such answer adds the one Error among the finish results.
                if (await editableMonitoringAnswer.CanSubmitMonitoringForDigitalMerchandisingAsync())
                {
                    notSubmittedAnswers.Add(editableMonitoringAnswer);
                }
            }

            if (notSubmittedAnswers.Any())
            {
                failedValidations.Add(new FinishActivityValidationResult(
                    FinishActivityValidationFailure.MonitoringForDigitalMerchandisingNotSubbitted,
                    ValidationResultType.Error));
            }

            // The presenter is only held for the lifetime of the using block; the high-priority
            // tasks are read through it with the filter built here.
            using (var taskPresenter = await GetTaskPresenterAsync())
            {
                // Only tasks that are standard, valid, enabled and High priority, with status
                // NotStarted or InProgress, pass. For example, a High task that is already
                // completed, or a task of another priority that has not started, is not counted.
                var filterBuilder = new TaskCollectionFilterBuilder();
                filterBuilder.FilterOnlyStandardTasks();
                filterBuilder.FilterOnlyValidTasks();
                filterBuilder.FilterTasksWithPriority(new[] { TaskPriority.High });
                filterBuilder.FilterOnlyTasksWithStatuses(
                        new[] { BusinessLayer.Tasks.TaskStatus.NotStarted, BusinessLayer.Tasks.TaskStatus.InProgress });
                filterBuilder.FilterOnlyEnabledTasks();

                // Assigns the collection presenter that goes straight into the result, unlike the
                // other lists, which are wrapped in presenters at the end.
                await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       notCompletedHighPriorityTasks = taskPresenter.GetExecutionTasks(filterBuilder);
                                                   });
            }

            notCompletedHighPriorityForms = await GetNotFilledHighPriorityFormsAsync(false);
            notCompletedHighPriorityMonitorings = await GetNotFilledHighPriorityMonitoringsAsync(false);

            // Booking sheets are checked only when the user may view them; otherwise the list
            // stays empty and no booking sheet warning is raised.
            if (await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewBookingSheetsAsync())
            {
                notCompletedHighPriorityBookingSheets = await (await customer.GetBookingSheetsPresenterAsync()).GetNotFilledHighPriorityBookingSheetsAsync(CustomerActivityBl, false);
            }
            // A step counts when its recommendation is high priority and its status is anything
            // but Completed. A null step list adds nothing.
            if (_recommendationActivitySteps != null)
            {
                foreach (var activityStep in _recommendationActivitySteps)
                {
                    if (activityStep.Recommendation.IsHighPriority && activityStep.Status != ActivityStepStatus.Completed)
                        notCompletedHighPriorityRecommendationsActivitySteps.Add(activityStep);
                }
            }

            var hasPermission = await ApplicationSessionContext.Instance.CurrentUser.Permissions
                                                                   .HasPermissionToViewOrdersAsync();

            // Order drafts are fetched only when the activity is InProgress and the user may view
            // orders, because the && chain stops at the first false term.
            if (Status == ActivityStatus.InProgress && hasPermission && (await (await GetOrdersPresenterAsync()).GetOrderDraftsAsync(true, this)).Any())
            {
                // Если люди не успевают полностью заполнить заказы - показывать предупреждение.
                failedValidations.Add(new FinishActivityValidationResult(FinishActivityValidationFailure.UnfinishedOrders, ValidationResultType.Warning));
            }

            if (notCompletedHighPriorityTasks.Any())
            {
                failedValidations.Add(new FinishActivityValidationResult(FinishActivityValidationFailure.HighPriorityTaskNotCompleted,
                                                                         ValidationResultType.Warning));
            }

            if (notCompletedHighPriorityMonitorings.Any())
            {
                failedValidations.Add(new FinishActivityValidationResult(FinishActivityValidationFailure.HighPriorityMonitoringsNotCompleted,
                                                                         ValidationResultType.Warning));
            }

            if (notCompletedHighPriorityForms.Any())
            {
                failedValidations.Add(new FinishActivityValidationResult(FinishActivityValidationFailure.HighPriorityFormsNotCompleted,
                                                                         ValidationResultType.Warning));
            }

            if (notCompletedHighPriorityBookingSheets.Any())
            {
                failedValidations.Add(new FinishActivityValidationResult(FinishActivityValidationFailure.HighPriorityBookingSheetsNotCompleted,
                                                                         ValidationResultType.Warning));
            }

            if (notCompletedHighPriorityRecommendationsActivitySteps.Any())
            {
                failedValidations.Add(new FinishActivityValidationResult(FinishActivityValidationFailure.HighPriorityRecommendationsNotCompleted,
                                                                        ValidationResultType.Warning));
            }

            // The basket is checked only for an InProgress activity. A null basket instance or an
            // empty item list adds nothing.
            if (Status == ActivityStatus.InProgress && ProductBasket.Instance != null
                && ProductBasket.Instance.Items.Any())
            {
                failedValidations.Add(new FinishActivityValidationResult(FinishActivityValidationFailure.ShoppingListNotEmpty,
                                                                         ValidationResultType.Warning));
            }

            // Besides the failures, the result carries every collected list, each one empty where
            // its check found nothing.
            return new FinishActivityValidation(failedValidations, new CollectionPresenter<FormDefinition>(notFilledMandatoryForms), new CollectionPresenter<MonitoringDefinition>(notFilledMandatoryMonitorings), new CollectionPresenter<ExecutionTask>(notFilledMandatoryTasks), new CollectionPresenter<EditableMonitoringAnswer>(notSubmittedAnswers), notCompletedHighPriorityTasks, new CollectionPresenter<MonitoringDefinition>(notCompletedHighPriorityMonitorings), new CollectionPresenter<FormDefinition>(notCompletedHighPriorityForms), new CollectionPresenter<BookingSheetDefinition>(notCompletedHighPriorityBookingSheets), new CollectionPresenter<ActivityStepRelatedToRecommendation>(notCompletedHighPriorityRecommendationsActivitySteps));
        }

        /// <summary>
        /// Checks the configuration flag and the status independently, so an Opened activity for a
        /// user who may not pause yields both NotAllowed and WrongActivityStatus.
        /// </summary>
        public async Task<PauseActivityValidation> CanPauseActivityAsync()
        {
            var failedValidations = new List<PauseActivityValidationFailure>();

            await CustomTaskScheduler.Schedule(() =>
            {
                if (!ApplicationSessionContext.Instance.CurrentUser.BlUser.Configuration.IsPauseActivityAllowed)
                {
                    failedValidations.Add(PauseActivityValidationFailure.NotAllowed);
                }

                if (CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.Opened)
                {
                    failedValidations.Add(PauseActivityValidationFailure.WrongActivityStatus);
                }
                else
                {
                    // An activity that is not Opened is validated against a move to Opened. Only
                    // WrongActivityStatusOperation is mapped; any other failure identification
                    // throws InvalidOperationException out of the scheduled work.
                    var validationResult = CustomerActivityWrapper.Validate(BusinessLayer.Activities.ActivityStatus.Opened);
                    if (!validationResult.Result)
                    {
                        failedValidations.AddRange(validationResult.FailedValidations.Select(x =>
                                                                                            {
                                                                                                if (x.Identification == CustomerActivityValidationFailure.WrongActivityStatusOperation)
                                                                                                {
                                                                                                    return PauseActivityValidationFailure.WrongActivityStatus;
                                                                                                }

                                                                                                throw new InvalidOperationException();
                                                                                            }));
                    }
                }
            });

            return new PauseActivityValidation(failedValidations);
        }

        /// <summary>
        /// Gathers start failures and, when another opened activity for the same customer is found
        /// in the trip, returns that activity with them. Edits passed in are applied only for the
        /// duration of the checks.
        /// </summary>
        public async Task<StartActivityValidation> CanStartActivityAsync(EditableCustomerActivityData editableActivityData = null,
                                                                   GeographicCoordinates currentPosition = null)
        {
            EditableCustomerActivityData previusEditableActivityData = null;

            // Captures the current editable data before any other step so that it can be applied
            // back after the checks.
            if (editableActivityData != null)
                previusEditableActivityData = await GetEditableActivityDataAsync();

            var failedValidations = new List<StartActivityValidationResult>();
            Ixritec.ApplicationLayer.Activities.CustomerActivity duplicatedActivity = null;

            Trip activityTrip = null;
            TripMode tripMode = TripMode.SingleDay;
            StartDuplicateActivitiesOption startDuplicateActivitiesOption = StartDuplicateActivitiesOption.DoNothing;
            var customerActivitiesInTrip = new List<Activity>();
            bool isCreditBlockNotificationEnabled = false;

            // The trip, trip mode, duplicate option and credit block setting are loaded only for
            // local activities. Other activities keep the defaults: no trip, SingleDay, DoNothing,
            // no duplicates and notifications off.
            if (CustomerActivityWrapper.IsFromLocalDatabase)
            {
                activityTrip = await GetTripAsync();
                tripMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetTripModeAsync();
                if (ApplicationSessionContext.Instance.CurrentTrip != null)
                {
                    // Duplicates are searched only when a trip is running, the activity is
                    // Scheduled or Confirmed, and the configured option is not DoNothing.
                    if (CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.Scheduled
                        || CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.Confirmed)
                    {
                        startDuplicateActivitiesOption = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetStartDuplicateActivitiesOptionAsync();
                        if (startDuplicateActivitiesOption != StartDuplicateActivitiesOption.DoNothing)
                        {
                            customerActivitiesInTrip = await GetDuplicatedOpenedCustomersActivities();
                        }
                    }
                }
                isCreditBlockNotificationEnabled = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetIsCreditBlockNotificationEnabledAsync();
            }

            if (editableActivityData != null)
                await TransferDataToBlActivityAsync(CustomerActivityWrapper, editableActivityData);

            await CustomTaskScheduler.Schedule(() =>
            {
                // The checks form a chain. An activity of another user gets only
                // CannotStartOtherUserActivity, and an InProgress one gets only
                // WrongActivityStatus. Only the remaining case runs business validation and the
                // trip checks.
                if (!ApplicationSessionContext.Instance.CurrentUser.Equals(new ApplicationLayer.Users.User(CustomerActivityWrapper.User)))
                {
                    failedValidations.Add(
                        new StartActivityValidationResult(
                            StartActivityValidationFailure.CannotStartOtherUserActivity,
                            ValidationResultType.Error));
                }
                else if (CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.InProgress)
                {
                    failedValidations.Add(
                        new StartActivityValidationResult(StartActivityValidationFailure.WrongActivityStatus,
                                                          ValidationResultType.Error));
                }
                else
                {
                    // Business failures, validated against the passed position, are converted one
                    // by one and added with the severity each conversion gives.
                    var validationResult = CustomerActivityWrapper.Validate(BusinessLayer.Activities.ActivityStatus.InProgress, currentPosition);
                    if (validationResult.FailedValidations.Any())
                    {
                        failedValidations.AddRange(
                            validationResult.FailedValidations.Select(x => x.AsStartActivityValidationResult()));
                    }

                    // Trip checks apply only to local activities. Without a running trip, the only
                    // trip failure added is NoRunningTrip.
                    if (CustomerActivityWrapper.IsFromLocalDatabase)
                    {
                        var currentTrip = ApplicationSessionContext.Instance.CurrentTrip;
                        if (currentTrip == null)
                        {
                            failedValidations.Add(
                                new StartActivityValidationResult(StartActivityValidationFailure.NoRunningTrip,
                                                                  ValidationResultType.Error));
                        }
                        else
                        {
                            // With no trip stored for the activity, it is checked against the
                            // working-day window that GetDayTime returns for the current trip's
                            // date. Item1 and Item2 are compared as the window's lower and upper
                            // bounds.
                            if (activityTrip == null)
                            {
                                var dayTime = CalendarDateStorage.Instance.GetDayTime(
                                    ApplicationSessionContext.Instance.CurrentUser, currentTrip.CalendarDate,
                                    currentTrip.CalendarDate);
                                // Applies only to activities not yet Opened and to the four listed
                                // trip modes. The window must contain the current time, and in
                                // OvernightStartDayTimeNotConsidered, Item1 must also fall on
                                // today's date. For example, with a window of 08:00 to 18:00 today
                                // and a current time of 19:00, Item2 is earlier than now, so
                                // ActivityFromOldTrip is added.
                                if (CustomerActivityWrapper.Status != BusinessLayer.Activities.ActivityStatus.Opened && (tripMode == TripMode.SingleDay || tripMode == TripMode.SingleDayOneTripPerDay || tripMode == TripMode.OvernightStartDayTimeConsidered || tripMode == TripMode.OvernightStartDayTimeNotConsidered) && ((tripMode == TripMode.OvernightStartDayTimeNotConsidered && dayTime.Item1.Date != CurrentDateTime.Instance.Get().Date) || dayTime.Item1 > CurrentDateTime.Instance.Get() || dayTime.Item2 < CurrentDateTime.Instance.Get()))
                                {
                                    failedValidations.Add(
                                        new StartActivityValidationResult(
                                            StartActivityValidationFailure.ActivityFromOldTrip,
                                            ValidationResultType.Error));
                                }
                                else if ((dayTime.Item1 > Start)
                                    || ((tripMode == TripMode.SingleDay || tripMode == TripMode.SingleDayOneTripPerDay || tripMode == TripMode.OvernightStartDayTimeConsidered || tripMode == TripMode.OvernightStartDayTimeNotConsidered) && (dayTime.Item2 < Start)))
                                {
                                    // Reached when the window check passes or does not apply. In
                                    // any mode the planned Start must not precede Item1, and in
                                    // the four listed modes it must not follow Item2. For example,
                                    // a Start of 07:30 against a window opening at 08:00 gives
                                    // ActivityOutsideCurrentTrip.
                                    failedValidations.Add(
                                        new StartActivityValidationResult(
                                            StartActivityValidationFailure.ActivityOutsideCurrentTrip,
                                            ValidationResultType.Error));
                                }
                            }
                            else
                            {
                                // When the activity has its own trip, only its internal id is
                                // compared with the current trip's id; a mismatch gives
                                // WrongRunningTrip.
                                if (activityTrip.BlTrip.TripInternalId != currentTrip.BlTrip.TripInternalId)
                                {
                                    failedValidations.Add(
                                        new StartActivityValidationResult(StartActivityValidationFailure.WrongRunningTrip,
                                                                          ValidationResultType.Error));
                                }
                            }

                            if (startDuplicateActivitiesOption != StartDuplicateActivitiesOption.DoNothing && customerActivitiesInTrip.Any())
                            {
                                // ShowError makes the duplicate an Error; any other option except
                                // DoNothing makes it a Warning.
                                var severity = startDuplicateActivitiesOption == StartDuplicateActivitiesOption.ShowError
                                                   ? ValidationResultType.Error
                                                   : ValidationResultType.Warning;

                                // Only the first duplicate is returned, cast to CustomerActivity.
                                // The explicit cast throws if that entry is another kind of
                                // Activity.
                                duplicatedActivity =
                                    (CustomerActivity) customerActivitiesInTrip.First();

                                failedValidations.Add(
                                    new StartActivityValidationResult(StartActivityValidationFailure.ActivityForCustomerAlreadyOpened,
                                                                      severity));
                            }

                            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

                            // Warns about a missing customer position only when all of these hold:
                            // there is no position, the activity type carries the
                            // ChangeCustomerPosition flag, the user may edit customer GPS, and the
                            // activity is not Opened.
                            if (CustomerActivityWrapper.Customer.Position == null
                                && CustomerActivityWrapper.Type != null
                                && CustomerActivityWrapper.Type.Flags.IsSet(ActivityTypeFlags.ChangeCustomerPosition)
                                && user.Configuration.IsEditCustomerGPSAllowed
                                && CustomerActivityWrapper.Status != BusinessLayer.Activities.ActivityStatus.Opened)
                            {
                                failedValidations.Add(new StartActivityValidationResult(
                                                          StartActivityValidationFailure.CustomerPositionIsEmpty,
                                                          ValidationResultType.Warning));
                            }

                            // A credit block is only ever a Warning, and it is raised only when
                            // the user's configuration enables that notification.
                            if (CustomerActivityWrapper.Customer.IsCreditBlocked && isCreditBlockNotificationEnabled)
                            {
                                failedValidations.Add(new StartActivityValidationResult(
                                                          StartActivityValidationFailure.CustomerIsCreditBlocked,
                                                          ValidationResultType.Warning));
                            }
                        }
                    }
                }
            });

            // Applies the captured data back to the wrapper, so the edits passed in do not stay on
            // it after the check.
            if (previusEditableActivityData != null)
                await TransferDataToBlActivityAsync(CustomerActivityWrapper, previusEditableActivityData);

            // duplicatedActivity stays null unless the ActivityForCustomerAlreadyOpened failure
            // was added.
            return new StartActivityValidation(failedValidations, duplicatedActivity);
        }
    }
}
