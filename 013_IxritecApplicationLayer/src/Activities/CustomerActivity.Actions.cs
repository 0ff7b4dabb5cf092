/*
 * Runs the lifecycle operations of a customer visit: confirming, starting, pausing, finishing and
 * deleting it, along with helpers for automatic task creation, operation logging and cleanup. Each
 * public operation first runs a Can… or Validate check and returns that validation object, and it
 * does its side effects only when the check passes. Reads and writes of the business-layer wrapper
 * happen inside delegates passed to CustomTaskScheduler.Schedule, and their results are carried
 * out through captured locals before the awaited application-level steps run. Start sets
 * InProgress, pause sets Opened, finish sets Closed and confirm sets Confirmed, and each passes
 * the previous status to ExecuteAfterChangeStatus. Start, pause and finish also write an operation
 * log, and pause, finish and resumed starts link that log to the visit's earlier start, pause or
 * resume log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ixritec.ApplicationLayer.Activities.ActivityActionsValidations;
using Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Monitorings.Data;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.StoreRatings;
using Ixritec.ApplicationLayer.StoreRatings.Exceptions;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Monitorings.Import;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Locations;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.OperationLogs;
using Ixritec.Sync.Contract;
using AyncSupport = Ixritec.ApplicationLayer.Core.AyncSupport;
using Task = System.Threading.Tasks.Task;

namespace Ixritec.ApplicationLayer.Activities
{
    public partial class CustomerActivity : Activity
    {
        /// <summary>
        /// Vrati otvorene (Opened) aktivity zakaznika v aktualnej trase.
        /// </summary>
        private async Task<List<Activity>> GetDuplicatedOpenedCustomersActivities()
        {
            // Reads the customer from the wrapper inside Schedule and queries only activities with
            // status Opened. A visit paused by PauseActivityAsync, which sets Opened, is therefore
            // returned here alongside any other open visit of the same customer in the current
            // trip.
            var presenter = new ActivitiesPresenter();
            global::Ixritec.BusinessLayer.Customers.Customer customer = null;
            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                customer = CustomerActivityWrapper.Customer;
            });

            return await presenter.GetCustomerActivitiesInCurrentTripAsync(customer, new List<ActivityStatus>
            {
                ActivityStatus.Opened
            });
        }

        /// <summary>
        /// Spravi potvrdenie aktivity.
        /// </summary>
        public async Task<ConfirmActivityValidation> ConfirmActivityAsync()
        {
            BusinessLayer.Activities.ActivityStatus? previousStatus;
            var failedValidations = new List<ConfirmActivityValidationFailure>();

            ICustomerActivityValidation customerActivityValidation = null;
            previousStatus = default(BusinessLayer.Activities.ActivityStatus?);

            // aktivitu nemozno potvrdit
            if (CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.Confirmed || CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.InProgress)
            {
                // Confirmed or InProgress activities are rejected up front without calling
                // Validate, so nothing is saved and the result carries only WrongActivityStatus.
                failedValidations.Add(ConfirmActivityValidationFailure.WrongActivityStatus);
            }
            else
            {
                await AyncSupport.CustomTaskScheduler.Schedule(
                    () =>
                    {
                        // The status is captured before any change so that
                        // ExecuteAfterChangeStatus later receives the pre-confirmation value, e.g.
                        // Scheduled when a scheduled visit is confirmed.
                        previousStatus = CustomerActivityWrapper.Status;
                        customerActivityValidation = CustomerActivityWrapper.Validate(BusinessLayer.Activities.ActivityStatus.Confirmed, null);
                        if (customerActivityValidation.Result)
                        {
                            // Local activities are confirmed and saved right here. Service-backed
                            // ones only get their status changed after this delegate, because
                            // their save is an awaited web-service call made outside it.
                            if (IsFromLocalDatabase)
                            {
                                CustomerActivityWrapper.Status = BusinessLayer.Activities.ActivityStatus.Confirmed;
                                CustomerActivityWrapper.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, null);
                            }
                        }
                        else
                        {
                            // Validation failures are translated into the confirm-specific enum.
                            // Only the two identifications listed are mapped; any other makes the
                            // lambda throw InvalidOperationException while AddRange enumerates the
                            // Select.
                            failedValidations.AddRange(customerActivityValidation.FailedValidations.Select(
                                x =>
                                {
                                    switch (x.Identification)
                                    {
                                        case CustomerActivityValidationFailure.WrongActivityStatusOperation:
                                            return ConfirmActivityValidationFailure.WrongActivityStatus;
                                        case CustomerActivityValidationFailure.CannotRevertActivityDueToAlreadyExistingRelatedObjects:
                                            return ConfirmActivityValidationFailure.CannotRevertActivityDueToAlreadyExistingRelatedObjects;

                                        default:
                                            throw new InvalidOperationException();
                                    }
                                }));
                        }
                    });

                // customerActivityValidation is always assigned here, because this branch is only
                // reached after the scheduled delegate above has run Validate.
                if (customerActivityValidation.Result)
                {
                    if (!IsFromLocalDatabase)
                    {
                        // For a service-backed activity, the status is set in memory, serialised
                        // to XML by CustomerActivityFromService and posted with the session id
                        // from the current token. The cast expects every non-local wrapper to be
                        // of that type.
                        var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                        CustomerActivityWrapper.Status = BusinessLayer.Activities.ActivityStatus.Confirmed;

                        var customerActivityData = await ((CustomerActivityFromService)CustomerActivityWrapper).GetXmlString();
                        var webServiceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
                        await webServiceClient.SaveActivity(token.SessionId, customerActivityData);
                    }
                    // Runs for both local and service-backed activities after a successful
                    // confirmation, passing a one-element list.
                    await HiddenTripItemStorage.Instance.DeleteHiddenActivitiesAsync(new List<Activity> { this });
                }

                // Post-confirmation bookkeeping runs in a second scheduled delegate after the web
                // call has returned. OriginalStatus is therefore only moved to the new status once
                // the server save has completed without throwing.
                await AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    if (customerActivityValidation.Result)
                    {
                        if (!IsFromLocalDatabase)
                        {
                            ((CustomerActivityFromService)CustomerActivityWrapper).OriginalStatus = ((CustomerActivityFromService)CustomerActivityWrapper).Status;
                        }

                        // previousStatus was captured in the first delegate whenever validation
                        // ran, so ExecuteAfterChangeStatus gets the status the activity had before
                        // confirmation.
                        if (previousStatus != null)
                        {
                            ExecuteAfterChangeStatus(previousStatus.Value);
                        }
                    }
                });
            }

            // An empty failure list signals success; the rejection paths above fill it with one or
            // more entries.
            return new ConfirmActivityValidation(failedValidations);
        }

        /// <summary>
        /// Vymaze aktivitu. Aktivitu prihlaseneho pouzivatela vymaze lokalne, inak cez webovu sluzbu.
        /// </summary>
        public override async Task<RequestActivityServiceResult<DeleteActivityValidation>> DeleteActivityAsync()
        {
            // Stays Successful when validation fails or the activity is deleted locally; only the
            // web-service branch replaces it with the repository's outcome.
            var serviceResultType = RequestActivityServiceResultType.Successful;
            var deleteActivityValidation = await CanDeleteActivityAsync();
            if (deleteActivityValidation.Result)
            {
                var customerActivityInternalId = 0;
                await AyncSupport.CustomTaskScheduler.Schedule(
                    () =>
                    {
                        // The owner's internal id is read via Schedule and compared with the
                        // signed-in user's id. The user's own activity is deleted locally; anyone
                        // else's activity is deleted through the web service.
                        customerActivityInternalId = CustomerActivityWrapper.User.UserInternalId;
                    });

                // Ak sa jedna o aktivitu vstupneho pouzivatela, nema sa robit synchronizacia
                if (customerActivityInternalId == ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
                {
                    // Local deletion first clears cached travel times for the activity's start
                    // date and the activity's application settings, then removes the business
                    // object.
                    await TravelTimeStorage.ClearCacheAsync(Start.Date);
                    this.ClearApplicationSettings();
                    global::Ixritec.BusinessLayer.Users.User user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
                    await AyncSupport.CustomTaskScheduler.Schedule(() =>
                    {
                        // Loads all activities of the current user and looks this one up by
                        // ActivityInternalId, which must have a value. When the activity is not
                        // found, nothing is removed and the rest of the method still proceeds.
                        var customerActivityCollection = new global::Ixritec.BusinessLayer.Activities.ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        var filterBuilder = new global::Ixritec.BusinessLayer.Activities.ActivityCollectionFilterBuilder();
                        filterBuilder.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        customerActivityCollection.LoadItems(filterBuilder);

                        var activity = customerActivityCollection.GetActivity(CustomerActivityWrapper.ActivityInternalId.Value);
                        if (activity != null)
                        {
                            customerActivityCollection.RemoveActivity(activity, user);
                        }
                    });
                    // Gamification is recalculated for the appointment only on the local path.
                    await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Appointment, ActivityInternalId);
                }
                else
                {
                    // The web-service client is created lazily, and the call is wrapped by
                    // _activityRepository.Execute, whose returned result type is passed back to
                    // the caller.
                    CreateWebServiceClientIfNeeded();

                    serviceResultType = await _activityRepository.Execute(
                        async () =>
                        {
                            var token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                            await _webServiceClient.DeleteAppointmentsAsync(token.SessionId, this);
                        });
                }

                // Both callbacks run after either deletion path, but only when validation passed;
                // _activityChanged is invoked with true and a null date.
                if (_deleteAction != null)
                {
                    _deleteAction(CustomerActivityBl);
                }

                if (_activityChanged != null)
                {
                    await _activityChanged(this, true, null);
                }
            }

            // The validation is returned together with the service result, so callers check both:
            // a failed validation comes back with Successful as its service result type.
            return new RequestActivityServiceResult<DeleteActivityValidation>(
                deleteActivityValidation,
                serviceResultType);
        }

        /// <summary>
        /// Adjust the data and finishes the activity.
        /// </summary>
        public async Task<FinishActivityValidation> FinishActivityAsync(GeographicCoordinates currentPosition = null)
        {
            FinishActivityValidation result;

            // Finishing has no status precondition of its own here; CanFinishActivityAsync
            // decides, given a null first argument and the current position.
            result = await CanFinishActivityAsync(null, currentPosition);
            if (result.Result)
            {
                await AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    // The status is set to Closed and saved with the current position in one
                    // delegate, before the operation log lookup, so the FinishActivity log refers
                    // to this visit's last start, pause or resume log.
                    var previousStatus = CustomerActivityWrapper.Status;
                    CustomerActivityWrapper.Status = BusinessLayer.Activities.ActivityStatus.Closed;
                    CustomerActivityWrapper.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, currentPosition);

                    this.ExecuteAfterChangeStatus(previousStatus);

                    var newOperationLog = this.GetPreviousActivityOperationLog();
                    this._operationLog
                      .Log(OperationCode.FinishActivity, this.ActivityInternalId, null, newOperationLog, null);
                });

                // Cleanup after closing: sales folder data is cleared, the session's current
                // activity is reset, and then the basket, photo import context, gamification and
                // step states are reset for this visit.
                this.ClearSalesFolderData();

                await ApplicationSessionContext.Instance.SetCurrentActivityAsync(null);


                await Core.ProductBasket.ProductBasket.Instance.ClearActivityContextAsync(Core.ProductBasket.ClearActivityStatus.Finished);
                await MonitoringImportPhotoRepository.Instance.ClearActivityContextAsync();
                // ActivityInternalId.Value throws when the activity has no id, so finishing
                // expects a stored activity.
                await GamificationManager.Instance.RecalculateOnActivityFinished(ActivityInternalId.Value);
                ActivityStepStateSettings.Instance.ClearActivityStepRelatedObjectStatesSettings(this);

                // Answers whose scenes have all been uploaded are removed from local storage, and
                // every current answer is disposed.
                await ClearUploadedMonitoringAnswersAsync();

                var backgroundSynchronizationMode = await GetBackgroundSynchronizationModeAsync();
                var backgroundSynchronization = ApplicationSessionContext.Instance.BackgroundSynchronization;

                // Synchronisation is skipped when no background synchroniser exists or when the
                // mode is NoSynchronization. Otherwise the activity-end setting chooses between a
                // normal background sync and an upload-only one.
                if ((backgroundSynchronization != null) && (backgroundSynchronizationMode != BackgroundSynchronizationMode.NoSynchronization))
                {
                    var syncMode = (await GetActivityEndBackgroundSynchronizationModeAsync()) == ActivityBackgroundSynchronizationMode.Sync ?
                        SyncMode.AutomaticNormal : SyncMode.AutomaticUploadOnly;

                    await backgroundSynchronization.SynchronizeAsync(syncMode);
                }

                // Application settings are cleared last, after any synchronisation has been
                // started and awaited.
                this.ClearApplicationSettings();
            }

            return result;
        }

        public async Task<PauseActivityValidation> PauseActivityAsync()
        {
            PauseActivityValidation result;

            // Pausing moves the status to Opened, the same status StartActivityAsync later uses to
            // recognise a resumed visit.
            result = await CanPauseActivityAsync();
            if (result.Result)
            {
                await AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    var previousStatus = CustomerActivityWrapper.Status;
                    CustomerActivityWrapper.Status = BusinessLayer.Activities.ActivityStatus.Opened;
                    // Saved without a position, unlike start and finish, which pass
                    // currentPosition to Save.
                    CustomerActivityWrapper.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, null);

                    this.ExecuteAfterChangeStatus(previousStatus);

                    var newOperationLog = this.GetPreviousActivityOperationLog();
                    // The pause log references the visit's preceding start, pause or resume log,
                    // which is looked up after the save.
                    this._operationLog
                      .Log(OperationCode.PauseActivity, this.ActivityInternalId, null, newOperationLog, null);
                });

                // The activity stops being current, and the basket context is cleared with the
                // Paused status rather than Finished.
                await ApplicationSessionContext.Instance.SetCurrentActivityAsync(null);

                await Core.ProductBasket.ProductBasket.Instance.ClearActivityContextAsync(Core.ProductBasket.ClearActivityStatus.Paused);
            }

            return result;
        }

        /// <summary>
        /// Spusti aktivitu.
        /// </summary>
        /// <param name="storeRatingFormater">Formater date a cislic. Nie je mozne pouzit ApplicationSessionContext, kvoli tomu aby sa dala metoda testovat oproti webserverom s mockovanym formaterom.</param>
        public async Task<StartActivityValidation> StartActivityAsync(
            IStoreRatingFormater storeRatingFormater,
            EditableCustomerActivityData activityData = null,
            GeographicCoordinates currentPosition = null)
        {
            StartActivityValidation result;

            // Editable data is saved only after CanStartActivityAsync has accepted it, and before
            // the status changes.
            result = await CanStartActivityAsync(activityData, currentPosition);
            if (result.Result)
            {
                if (activityData != null)
                {
                    await SaveEditableActivityDataAsync(activityData);
                }
                bool automaticTasksShouldBeGenerated = false;
                // The initial Scheduled value is overwritten in the delegate with the actual
                // status before it is used.
                var previousStatus = BusinessLayer.Activities.ActivityStatus.Scheduled;
                await AyncSupport.CustomTaskScheduler.Schedule(
                    () =>
                    {
                        // Automatic tasks are generated only when starting from Scheduled or
                        // Confirmed. Opened, the status a paused visit has, gives false, so
                        // resuming does not create the tasks again.
                        automaticTasksShouldBeGenerated =
                            CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.Scheduled ||
                            CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.Confirmed;
                        previousStatus = CustomerActivityWrapper.Status;
                        CustomerActivityWrapper.Status = BusinessLayer.Activities.ActivityStatus.InProgress;
                        CustomerActivityWrapper.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, currentPosition);

                        this.ExecuteAfterChangeStatus(previousStatus);
                    });

                // The session's current activity and the product basket context are set before
                // logging and task generation.
                await ApplicationSessionContext.Instance.SetCurrentActivityAsync(this);
                await Core.ProductBasket.ProductBasket.Instance.SetActivityContextAsync(this);

                await AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    // Resuming a paused visit (previous status Opened) logs
                    // ContinueInPausedActivity linked to the previous log. Any other previous
                    // status logs a plain StartActivity with no reference.
                    if (previousStatus == BusinessLayer.Activities.ActivityStatus.Opened)
                    {
                        var newOperationLog = this.GetPreviousActivityOperationLog();
                        this._operationLog
                          .Log(OperationCode.ContinueInPausedActivity, this.ActivityInternalId, null, newOperationLog, null);
                    }
                    else
                    {
                        this._operationLog
                          .Log(OperationCode.StartActivity, this.ActivityInternalId, null, null, null);
                    }
                });


                if (automaticTasksShouldBeGenerated)
                {
                    // Generation happens after the status change and logging, once the activity is
                    // InProgress and current.
                    await GenerateAutomaticTasks(storeRatingFormater);
                }

                // Starting, like confirming, removes the activity from the hidden trip items.
                await HiddenTripItemStorage.Instance.DeleteHiddenActivitiesAsync(new List<Activity> { this });

                await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Appointment, ActivityInternalId);
            }

            return result;
        }

        /// <summary>
        /// Passes the business-layer coordinates, or null when no position is given, to the
        /// business object's own check inside Schedule.
        /// </summary>
        public async Task<Boolean> IsOutOfPositionAsync(GeographicCoordinates currentCoordinates)
        {
            var isOut = false;
            await AyncSupport.CustomTaskScheduler.Schedule(
            () =>
            {
                isOut = _customerActivityBl.IsOutOfPosition(currentCoordinates?.GeographicCoordinatesBl);
            });
            return isOut;
        }

        #region private methods

        /// <summary>
        ///     Vygeneruje automaticke ulohy.
        /// </summary>
        private async Task GenerateAutomaticTasks(IStoreRatingFormater storeRatingFormater)
        {
            // Walks the customer, its sales teams, each team's actual store rating, that rating's
            // sales drivers and their KPIs. It creates one task per KPI exception that is
            // non-empty, of a supported type and has task creation data.
            var shouldBeGenerated = false;

            // GetCustomer returns null when the wrapper has no customer; the calls below need a
            // customer.
            Customers.Customer customer = GetCustomer();
            var customerSalesTeams = await customer.GetAllSalesTeamsAsync();
            foreach (var salesTeam in customerSalesTeams)
            {
                var stData = await customer.GetSTDataAsync(salesTeam);
                var actualStoreRating = await stData.StoreRatingPresenter.GetActualStoreRatingAsync(storeRatingFormater);
                CollectionPresenter<SalesDriver> salesDrivers = await actualStoreRating.GetSalesDriversAsyc();
                foreach (var salesDriver in salesDrivers)
                {
                    foreach (var keyPerformanceIndicator in await salesDriver.GetKeyPerformanceIndicatorsAsync())
                    {
                        var kpiException = await keyPerformanceIndicator.GetKpiExceptionAsync();
                        // A null or empty exception produces no task.
                        if (kpiException != null && (kpiException.Count > 0))
                        {
                            if (IsAutomaticGeneratingTaskSupported(kpiException))
                            {
                                string note = null;
                                string subject = null;
                                CodelistItem type = null;
                                TaskPriority? taskPriority = null;

                                // All four cases follow one pattern. Each casts to the concrete
                                // exception and fetches its creation data; when data is present,
                                // it builds the note and subject from the exception's GenInfos or
                                // Products and takes type and priority from the data.
                                switch (kpiException.Type)
                                {
                                    case KpiExceptionType.CustomGenInfoException:
                                        var customKpiGenInfoException = (CustomKpiGenInfoException)kpiException;
                                        var taskCreationData = customKpiGenInfoException.GetAutomaticTaskCreationData();
                                        if (taskCreationData != null)
                                        {
                                            shouldBeGenerated = true;
                                            note = await taskCreationData.GetNoteAsync(customKpiGenInfoException.GenInfos);
                                            subject = await taskCreationData.GetSubjectAsync(customKpiGenInfoException.GenInfos);
                                            type = taskCreationData.Type;
                                            taskPriority = taskCreationData.Priority;
                                        }

                                        break;
                                    case KpiExceptionType.CustomGenInfoWithValueException:
                                        var customKpiGenInfoWithValueException = (CustomKpiGenInfoWithValueException)kpiException;
                                        var customKpiGenInfoWithValueExceptionTaskCreationData = customKpiGenInfoWithValueException.GetAutomaticTaskCreationData();
                                        if (customKpiGenInfoWithValueExceptionTaskCreationData != null)
                                        {
                                            shouldBeGenerated = true;
                                            note = await customKpiGenInfoWithValueExceptionTaskCreationData.GetNoteAsync(customKpiGenInfoWithValueException.GenInfos);
                                            subject = await customKpiGenInfoWithValueExceptionTaskCreationData.GetSubjectAsync(customKpiGenInfoWithValueException.GenInfos);
                                            type = customKpiGenInfoWithValueExceptionTaskCreationData.Type;
                                            taskPriority = customKpiGenInfoWithValueExceptionTaskCreationData.Priority;
                                        }
                                        break;
                                    case KpiExceptionType.CustomProductException:
                                        var customKpiProductException = (CustomKpiProductException)kpiException;
                                        var customKpiProductExceptionTaskCreationData = customKpiProductException.GetAutomaticTaskCreationData();
                                        if (customKpiProductExceptionTaskCreationData != null)
                                        {
                                            shouldBeGenerated = true;
                                            note = await customKpiProductExceptionTaskCreationData.GetNoteAsync(customKpiProductException.Products);
                                            subject = await customKpiProductExceptionTaskCreationData.GetSubjectAsync(customKpiProductException.Products);
                                            type = customKpiProductExceptionTaskCreationData.Type;
                                            taskPriority = customKpiProductExceptionTaskCreationData.Priority;
                                        }
                                        break;
                                    case KpiExceptionType.CustomProductWithValueException:
                                        var customKpiProductwithValueException = (CustomKpiProductWithValueException)kpiException;
                                        var customKpiProductwithValueExceptionTaskCreationData = customKpiProductwithValueException.GetAutomaticTaskCreationData();
                                        if (customKpiProductwithValueExceptionTaskCreationData != null)
                                        {
                                            shouldBeGenerated = true;
                                            note = await customKpiProductwithValueExceptionTaskCreationData.GetNoteAsync(customKpiProductwithValueException.Products);
                                            subject = await customKpiProductwithValueExceptionTaskCreationData.GetSubjectAsync(customKpiProductwithValueException.Products);
                                            type = customKpiProductwithValueExceptionTaskCreationData.Type;
                                            taskPriority = customKpiProductwithValueExceptionTaskCreationData.Priority;
                                        }
                                        break;

                                }

                                // shouldBeGenerated is true only when this exception's case found
                                // creation data, so at most one task is created per exception.
                                if (shouldBeGenerated)
                                {
                                    await CreateAutomaticTaskAsync(customer, note, subject, type, taskPriority);
                                }

                                // note, subject, type and priority are declared inside this block
                                // and start fresh on each pass; only shouldBeGenerated, declared
                                // at method scope, needs resetting before the next exception.
                                note = null;
                                shouldBeGenerated = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Vytvori novu ulohu pre aktivitu a zakaznika.
        /// </summary>
        private async Task CreateAutomaticTaskAsync(global::Ixritec.ApplicationLayer.Customers.Customer customer, string note, string subject, CodelistItem type, TaskPriority? taskPriority)
        {
            // The task is created through CreateTask, due on the moment the visit started.
            var startOfActivity = await GetStartOfInProgressActivityAsync();
            // The default sales team comes from the customer's task presenter. CreateTask then
            // runs inside Schedule with the start time, customer, team and the fields taken from
            // the KPI exception.
            var defaultSalesTeam = await customer.TaskPresenter.GetDefaultSalesTeamAsync();
            await AyncSupport.CustomTaskScheduler.Schedule(() => CreateTask(startOfActivity, customer, defaultSalesTeam, type, subject, note, taskPriority));
        }

        /// <summary>
        /// Vrati true/false podla toho, ci je mozne k danej vynimke vytvarat automaticky ulohu. Automaticke vytvorenie je podmienene timm,
        /// ci KpiException je typu CustomGenInfoException, CustomProductException, nakolko startom konkretnej aktivity sa generuju len ulohy k takymto vynimkam.
        /// </summary>
        private Boolean IsAutomaticGeneratingTaskSupported(KpiException kpiException)
        {
            // Accepts exactly the four types that the switch in GenerateAutomaticTasks handles, so
            // every accepted exception reaches a case there.
            return (kpiException.Type == KpiExceptionType.CustomGenInfoException ||
                kpiException.Type == KpiExceptionType.CustomProductException ||
                 kpiException.Type == KpiExceptionType.CustomGenInfoWithValueException ||
                 kpiException.Type == KpiExceptionType.CustomProductWithValueException);
        }
        #endregion

        /// <summary>
        /// Builds an activity around a CustomerActivityFromService read from the XML element, the
        /// wrapper type that ConfirmActivityAsync casts to on its web-service path.
        /// </summary>
        internal static CustomerActivity ParseActivityFromXml(XElement xmlElement, XNamespace defaultNamespace)
        {
            return new CustomerActivity(new CustomerActivityFromService(xmlElement, defaultNamespace));
        }

        /// <summary>
        /// The newest start, pause or resume log of this visit, which the next log of the visit
        /// refers to; null when the visit has no id or no such log.
        /// </summary>
        private BusinessLayer.OperationLogs.OperationLog GetPreviousActivityOperationLog()
        {
            // Without an id there is nothing to filter on, so no log is referenced.
            if (!ActivityInternalId.HasValue)
            {
                return null;
            }

            // Uses the current user's operation log collection, loaded with a filter on this
            // visit's id and the three codes. The first loaded item is returned, or null when none
            // match.
            var operationLogs = ApplicationSessionContext.Instance.CurrentUser.BlUser.OperationLogs;
            var filter = new OperationLogCollectionFilterBuilder();
            filter.FilterOperationLogsWithRefId(ActivityInternalId.Value);
            filter.FilterOperationLogsWithCodes(OperationCode.ActivityStart, OperationCode.ActivityPaused, OperationCode.ActivityResumed);
            operationLogs.LoadItems(filter);
            return operationLogs.FirstOrDefault();
        }

        /// <summary>
        /// Wraps the business-layer customer in a new application-layer Customer on each call, and
        /// returns null when the wrapper has no customer.
        /// </summary>
        internal global::Ixritec.ApplicationLayer.Customers.Customer GetCustomer()
        {
            global::Ixritec.ApplicationLayer.Customers.Customer customer = null;
            if (CustomerActivityWrapper.Customer != null)
            {
                customer = new global::Ixritec.ApplicationLayer.Customers.Customer(CustomerActivityWrapper.Customer);
            }

            return customer;
        }

        /// <summary>
        /// Vymaze dovod to tym, ze sa nevytvoril ziadny obchod, ak uz na aktivite existuje obchod
        /// </summary>
        internal async Task ClearNoOrderReasonIfNeeded()
        {
            // Orders are counted only when the business object exists; otherwise the count stays 0
            // and the no-order reason is kept.
            Customers.Customer customer = await this.GetCustomerAsync();
            var createdOrdersCount = 0;
            if (_customerActivityBl != null)
            {
                await AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    // Loads the customer's final orders, filtered to those created on this
                    // activity, and keeps only their count.
                    var createdOrders = customer.BlCustomer.FinalOrders;
                    var createdOrdersFilter = new global::Ixritec.BusinessLayer.Documents.Orders.FinalOrderCollectionFilterBuilder();
                    createdOrdersFilter.FilterFinalOrdersCreatedOnActivity(_customerActivityBl);

                    createdOrders.LoadItems(createdOrdersFilter);
                    createdOrdersCount = createdOrders.Count;
                });
            }

            if (createdOrdersCount > 0)
            {
                // With at least one order, the reason is cleared and the editable data is saved
                // back; e.g. 2 orders on the activity mean NoOrderReason becomes null.
                var editableActivityData = await GetEditableActivityDataAsync();
                editableActivityData.NoOrderReason = null;
                await SaveEditableActivityDataAsync(editableActivityData);
            }
        }

        /// <summary>
        /// Sets the start directly on the business object; no Save call is made here.
        /// </summary>
        internal void SetStart(DateTime start)
        {
            CustomerActivityBl.Start = start;
        }

        /// <summary>
        /// Sets the end directly on the business object; like SetStart, it does not save.
        /// </summary>
        internal void SetEnd(DateTime end)
        {
            CustomerActivityBl.End = end;
        }

        /// <summary>
        /// Stores the callback that DeleteActivityAsync invokes with this activity, true and a null
        /// date after a deletion; a later call replaces it.
        /// </summary>
        internal void SetActivityChanged(Func<Activity, bool, DateTime?, Task> activityChanged)
        {
            _activityChanged = activityChanged;
        }

        /// <summary>
        /// Loads the location's POS materials before counting them, so the count reflects the
        /// loaded items.
        /// </summary>
        private static int GetLocationPosMaterialsCount(Location location)
        {
            var locationPOSMaterials = location.POSMaterials;
            locationPOSMaterials.LoadItems();

            return locationPOSMaterials.Count();
        }

        private async Task ClearUploadedMonitoringAnswersAsync()
        {
            // Each answer's MonitoringAnswerInternalId must have a value, since .Value is read on
            // it.
            var monitoringAnswers = await this.GetCurrentDigitalMerchandizingMonitoringAnswers();
            foreach (var answer in monitoringAnswers)
            {
                var storage = DigitalMerchandizingDataStorage.Instance;

                if (await storage.ContainsAnswerAsync(answer.MonitoringAnswerInternalId.Value))
                {
                    var isUploaded = await storage.GetAllScenesUploaded(answer.MonitoringAnswerInternalId.Value);
                    if (isUploaded)
                    {
                        // An answer is removed only when the storage holds it and reports all its
                        // scenes uploaded; otherwise it stays in storage.
                        await storage.RemoveAnswerAsync(answer.MonitoringAnswerInternalId.Value);
                    }
                }

                // Every answer is disposed after it is checked, whether or not it was removed.
                answer.Dispose();
            }
        }
    }
}
