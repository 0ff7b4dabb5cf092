/*
 * Implements the private workings of a customer activity: formatting customer details, building
 * step objects for each assignment type, finding unfilled mandatory forms, monitorings and tasks,
 * and saving edits. Saving goes through SaveActivityDataAsync. It picks one of four paths based on
 * whether the activity is stored in the local database (IsFromLocalDatabase) and whether the
 * edited owner is the current user. It then either updates the activity in place or moves it
 * between the local business layer and the calendar-planning web service. Many business-layer
 * reads and writes run inside awaited CustomTaskScheduler.Schedule delegates, while helpers that
 * schedule their own work are awaited outside them. The move methods swap CustomerActivityWrapper,
 * the business-layer reference _customerActivityBl and IsFromLocalDatabase together, so all three
 * describe the same storage.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Core.Logging;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Locations;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.ApplicationLayer.Tasks;
using Task = System.Threading.Tasks.Task;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Locations;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesFolder;
using Ixritec.NetworkStorageHashing;


namespace Ixritec.ApplicationLayer.Activities
{
    public partial class CustomerActivity : Activity
    {
        /// <summary>
        /// Builds one "; "-separated line from the customer's id, names and address, and skips each
        /// optional part that is null or empty. For Id "C7", Name "Shop", empty Name2 to Name4 and
        /// City "Town", the result is "C7; Shop; Town". Name is appended without a check, so an
        /// empty Id and Name followed by City "Town" give "; Town".
        /// </summary>
        private string ComposeCustomerInfo()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // The id carries its own trailing separator, so every later part only needs a leading
            // "; ".
            if (!String.IsNullOrEmpty(CustomerActivityWrapper.Customer.Id))
            {
                stringBuilder.Append(CustomerActivityWrapper.Customer.Id + "; ");
            }
            stringBuilder.Append(CustomerActivityWrapper.Customer.Name);
            if (!String.IsNullOrEmpty(CustomerActivityWrapper.Customer.Name2))
            {
                stringBuilder.Append("; " + CustomerActivityWrapper.Customer.Name2);
            }
            if (!String.IsNullOrEmpty(CustomerActivityWrapper.Customer.Name3))
            {
                stringBuilder.Append("; " + CustomerActivityWrapper.Customer.Name3);
            }
            if (!String.IsNullOrEmpty(CustomerActivityWrapper.Customer.Name4))
            {
                stringBuilder.Append("; " + CustomerActivityWrapper.Customer.Name4);
            }

            // Add address.
            if (!String.IsNullOrEmpty(CustomerActivityWrapper.Customer.Address1))
            {
                stringBuilder.Append("; " + CustomerActivityWrapper.Customer.Address1);
            }
            if (!String.IsNullOrEmpty(CustomerActivityWrapper.Customer.City))
            {
                stringBuilder.Append("; " + CustomerActivityWrapper.Customer.City);
            }
            if (!String.IsNullOrEmpty(CustomerActivityWrapper.Customer.State))
            {
                stringBuilder.Append("; " + CustomerActivityWrapper.Customer.State);
            }
            if (!String.IsNullOrEmpty(CustomerActivityWrapper.Customer.Zip))
            {
                stringBuilder.Append("; " + CustomerActivityWrapper.Customer.Zip);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Turns a business-layer step assignment into the matching application-layer step object,
        /// passing the parent command step and this activity to each constructor. Each branch casts
        /// the assignment to the subtype named by its Type, so Type must match the runtime class or
        /// the cast throws InvalidCastException.
        /// </summary>
        private ActivityStepRelatedToObject CreateActivityStepRelatedToObject(Ixritec.BusinessLayer.Activities.ActivityStepAssignment activityStepAssignment, Ixritec.BusinessLayer.Activities.ActivityStepWithCommand parentActivityStepWithCommand)
        {
            ActivityStepRelatedToObject activityStepRelatedToObject;

            if (activityStepAssignment.Type == ActivityStepAssignmentType.Form)
            {
                activityStepRelatedToObject = new ActivityStepRelatedToForm((Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeForm)activityStepAssignment, parentActivityStepWithCommand, this);
            }
            else if (activityStepAssignment.Type == ActivityStepAssignmentType.Monitoring)
            {
                activityStepRelatedToObject = new ActivityStepRelatedToMonitoring((Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeMonitoring)activityStepAssignment, parentActivityStepWithCommand, this);
            }
            else if (activityStepAssignment.Type == ActivityStepAssignmentType.OrderTemplate)
            {
                activityStepRelatedToObject = new ActivityStepRelatedToOrderTemplate((Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeOrderTemplate)activityStepAssignment, parentActivityStepWithCommand, this);
            }
            else if (activityStepAssignment.Type == ActivityStepAssignmentType.Task)
            {
                activityStepRelatedToObject = new ActivityStepRelatedToTask((Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeTask)activityStepAssignment, parentActivityStepWithCommand, this);
            }
            else if (activityStepAssignment.Type == ActivityStepAssignmentType.BookingSheet)
            {
                activityStepRelatedToObject = new ActivityStepRelatedToBookingSheet((Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeBookingSheet)activityStepAssignment, parentActivityStepWithCommand, this);
            }
            else if (activityStepAssignment.Type == ActivityStepAssignmentType.SalesFolderDocument)
            {
                Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeSalesFolder activityStepAssignmentOfTypeSalesFolder = (Ixritec.BusinessLayer.Activities.ActivityStepAssignmentOfTypeSalesFolder)activityStepAssignment;
                // Sales-folder documents are split by data type: only File produces a file step,
                // and every other data type is treated as a web link.
                if (activityStepAssignmentOfTypeSalesFolder.SalesFolderDocument.DataType == BusinessLayer.SalesFolder.SalesFolderDocumentDataType.File)
                {
                    activityStepRelatedToObject = new ActivityStepRelatedToSalesFolderFile(activityStepAssignmentOfTypeSalesFolder, parentActivityStepWithCommand, this);
                }
                else
                {
                    activityStepRelatedToObject = new ActivityStepRelatedToSalesFolderWebLink(activityStepAssignmentOfTypeSalesFolder, parentActivityStepWithCommand, this);
                }
            }
            else
            {
                // Any assignment type not handled above is rejected, and the message names the
                // type.
                throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, "Not supported activity step assignment type: {0}", activityStepAssignment.Type));
            }

            return activityStepRelatedToObject;
        }
        /// <summary>
        /// Creates the cached calendar-planning client on first use only. The server base path is
        /// read once, so a later change to ServerBasePath does not reach an existing client. The
        /// move and update methods below construct their own clients instead of using this field.
        /// </summary>
        private void CreateWebServiceClientIfNeeded()
        {
            if (_webServiceClient == null)
            {
                _webServiceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
            }
        }
        /// <summary>
        /// Compares a business-layer codelist item with an application-layer one by
        /// CodelistItemInternalId. Two nulls count as equal, and a null against a value does not,
        /// so both clearing a value and setting one register as a change.
        /// </summary>
        private bool EqualsCodelist(Ixritec.BusinessLayer.Codelists.CodelistItem? codelistItemX, Ixritec.ApplicationLayer.Codelists.CodelistItem? codelistItemY)
        {
            return (codelistItemX == null && codelistItemY == null) || (codelistItemX != null && codelistItemY != null && codelistItemX.CodelistItemInternalId == codelistItemY.CodelistItemInternalId);
        }

        /// <summary>
        /// Invokes the registered delete callback with the business-layer activity, but only when
        /// the status passed in is Scheduled or Confirmed. For any other status, or when no
        /// callback is set, nothing happens. The ! passes CustomerActivityBl as it is and only
        /// silences the nullable warning.
        /// </summary>
        private void ExecuteAfterChangeStatus(BusinessLayer.Activities.ActivityStatus currentStatus)
        {
            if (currentStatus == BusinessLayer.Activities.ActivityStatus.Scheduled || currentStatus == BusinessLayer.Activities.ActivityStatus.Confirmed)
            {
                if (_deleteAction != null)
                {
                    _deleteAction(CustomerActivityBl!);
                }
            }
        }

        /// <summary>
        /// Collects the current answer of each digital-merchandising monitoring available to the
        /// customer on this activity. Definitions without a current answer are skipped. Each answer
        /// is wrapped together with an application-layer definition bound to the customer. The list
        /// is filled inside the scheduled delegate and is returned only after that delegate has
        /// been awaited.
        /// </summary>
        private async Task<IEnumerable<Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer>> GetCurrentDigitalMerchandizingMonitoringAnswers()
        {
            List<Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer> answers = new List<Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer>();

            await CustomTaskScheduler.Schedule(delegate ()
            {
                // Uses GetAvailableMonitoringsWithIgnoreHiddenList, whereas
                // GetNotFilledMandatoryMonitorings calls GetAvailableMonitorings.
                MonitoringDefinitionCollection monitoringDefinitions = CustomerActivityWrapper.Customer.GetAvailableMonitoringsWithIgnoreHiddenList(CustomerActivityBl!);

                MonitoringDefinitionCollectionFilterBuilder filterBuilder = new MonitoringDefinitionCollectionFilterBuilder();
                filterBuilder.FilterDigitalMerchandisingMonitoringOnly();

                // Loading with this sorting fixes the order in which answers are added to the
                // returned list.
                monitoringDefinitions.LoadItems(filterBuilder, MonitoringDefinitionSorting.MonitoringDefinitionMandatoryForActivityDescending);

                foreach (Ixritec.BusinessLayer.Monitorings.MonitoringDefinition monitoringDefinition in monitoringDefinitions)
                {
                    Ixritec.BusinessLayer.Monitorings.EditableMonitoringAnswer? editableMonitoringAnswer = monitoringDefinition.CurrentAnswer;
                    if (editableMonitoringAnswer != null)
                    {
                        answers.Add(new ApplicationLayer.Monitorings.EditableMonitoringAnswer(editableMonitoringAnswer, new ApplicationLayer.Monitorings.MonitoringDefinition(editableMonitoringAnswer.MonitoringDefinition, CustomerActivityWrapper.Customer)));
                    }
                }
            });

            return answers;
        }
        /// <summary>
        /// Runs the same query as GetCurrentDigitalMerchandizingMonitoringAnswers but keeps only
        /// answers whose DigitalProcessStatus is NotMarked. Definitions with no answer or with an
        /// already marked answer are left out, so an empty list means no current answer is still
        /// unmarked.
        /// </summary>
        private async Task<List<Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer>> GetCurrentMonitoringAnswersWithDigitalProcessStatusNotMarked()
        {
            List<Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer> answers = new List<Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer>();

            await CustomTaskScheduler.Schedule(delegate ()
            {
                MonitoringDefinitionCollection monitoringDefinitions = CustomerActivityWrapper.Customer.GetAvailableMonitoringsWithIgnoreHiddenList(CustomerActivityBl!);

                MonitoringDefinitionCollectionFilterBuilder filterBuilder = new MonitoringDefinitionCollectionFilterBuilder();
                filterBuilder.FilterDigitalMerchandisingMonitoringOnly();

                monitoringDefinitions.LoadItems(filterBuilder, MonitoringDefinitionSorting.MonitoringDefinitionMandatoryForActivityDescending);

                foreach (Ixritec.BusinessLayer.Monitorings.MonitoringDefinition monitoringDefinition in monitoringDefinitions)
                {
                    Ixritec.BusinessLayer.Monitorings.EditableMonitoringAnswer? editableMonitoringAnswer = monitoringDefinition.CurrentAnswer;
                    if (editableMonitoringAnswer != null && editableMonitoringAnswer.DigitalProcessStatus == BusinessLayer.Monitorings.DigitalProcessStatus.NotMarked)
                    {
                        answers.Add(new Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer(editableMonitoringAnswer, new Ixritec.ApplicationLayer.Monitorings.MonitoringDefinition(editableMonitoringAnswer.MonitoringDefinition, CustomerActivityWrapper.Customer)));
                    }
                }
            });

            return answers;
        }
        /// <summary>
        /// Flattens the products of all given location elements into one list, loading each
        /// element's product collection before reading it. An empty input yields an empty list, and
        /// products come out grouped by element in input order.
        /// </summary>
        private IEnumerable<Ixritec.BusinessLayer.Locations.LocationProduct> GetLocationProducts(IEnumerable<Ixritec.BusinessLayer.Locations.LocationElement> loadedLocationElementCollection)
        {
            List<Ixritec.BusinessLayer.Locations.LocationProduct> locationProducts = new List<Ixritec.BusinessLayer.Locations.LocationProduct>();

            // Untill changed in business layer, we have to load all location products separately for all location elements.

            foreach (Ixritec.BusinessLayer.Locations.LocationElement locationElement in loadedLocationElementCollection)
            {
                LocationProductCollection locationProductCollection = locationElement.Products;
                locationProductCollection.LoadItems();
                locationProducts.AddRange(locationProductCollection);
            }

            return locationProducts;
        }
        /// <summary>
        /// Returns the customer's locations, filtered to those created on this activity. The loaded
        /// collection itself is returned, not a copied list.
        /// </summary>
        private IEnumerable<Ixritec.BusinessLayer.Locations.Location> GetLocationsForSummary()
        {
            LocationCollection locationCollection = CustomerActivityWrapper.Customer.GetLocations(CustomerActivityBl!);

            LocationCollectionFilterBuilder filterBuilder = new LocationCollectionFilterBuilder();
            filterBuilder.FilterLocationsCreatedOnActivity(CustomerActivityBl!);
            locationCollection.LoadItems(filterBuilder);

            return locationCollection;
        }
        /// <summary>
        /// Returns the customer's form definitions that are mandatory, enabled and not yet answered
        /// on this activity. The attribute marks that callers run it from a scheduler task, since
        /// the loading here is not wrapped in Schedule. An empty result means no mandatory form is
        /// outstanding.
        /// </summary>
        [SchedulerInvocationRequired]
        private IEnumerable<Ixritec.BusinessLayer.Forms.FormDefinition> GetNotFilledMandatoryForms()
        {
            FormDefinitionCollection formDefinitionCollection = CustomerActivityWrapper.Customer.GetFormDefinitions(CustomerActivityBl!);
            FormDefinitionCollectionFilterBuilder filterBuilder = new FormDefinitionCollectionFilterBuilder();
            filterBuilder.FilterOnlyMandatoryForms();
            filterBuilder.FilterOnlyEnabledForms();
            filterBuilder.FilterFormsNotAnsweredOnActivity(CustomerActivityBl!);

            formDefinitionCollection.LoadItems(filterBuilder);

            return formDefinitionCollection;
        }
        /// <summary>
        /// Returns the customer's available monitorings that are mandatory, enabled and not
        /// answered on this activity, in the mandatory-for-activity sort order. Like the form
        /// query, it is marked for callers that already run inside a scheduler task.
        /// </summary>
        [SchedulerInvocationRequired]
        private IEnumerable<Ixritec.BusinessLayer.Monitorings.MonitoringDefinition> GetNotFilledMandatoryMonitorings()
        {
            MonitoringDefinitionCollection monitoringDefinitionCollection = CustomerActivityWrapper.Customer.GetAvailableMonitorings(CustomerActivityBl!);
            MonitoringDefinitionCollectionFilterBuilder filterBuilder = new MonitoringDefinitionCollectionFilterBuilder();
            filterBuilder.FilterOnlyMandatoryMonintorings();
            filterBuilder.FilterOnlyEnabledMonitorings();
            filterBuilder.FilterMonintoringsNotAnsweredOnActivity(CustomerActivityBl!);

            monitoringDefinitionCollection.LoadItems(filterBuilder, MonitoringDefinitionSorting.MonitoringDefinitionMandatoryForActivityDescending);
            return monitoringDefinitionCollection;
        }
        /// <summary>
        /// Finds mandatory tasks that are still open. The filter keeps tasks that are valid,
        /// mandatory, enabled, not completed and not rejected. ToList materialises the result while
        /// still inside the caller's scheduler task, so the returned list holds fixed items.
        /// </summary>
        [SchedulerInvocationRequired]
        private List<ExecutionTask> GetNotFilledMandatoryTasks()
        {
            // The presenter receives a factory that loads the customer's tasks for the activity's
            // user and this business-layer activity. The lambda is evaluated only when the
            // presenter invokes it, not at this line.
            TaskPresenter taskPresenter = new TaskPresenter(() => CustomerActivityWrapper.Customer.GetTasks(CustomerActivityBl!.User, _customerActivityBl), new ApplicationLayer.Customers.Customer(CustomerActivityWrapper.Customer), this);
            Ixritec.BusinessLayer.Tasks.TaskCollectionFilterBuilder filterBuilder = new Ixritec.BusinessLayer.Tasks.TaskCollectionFilterBuilder();
            filterBuilder.FilterOnlyValidTasks();
            filterBuilder.FilterOnlyMandatoryTasks();
            filterBuilder.FilterOnlyEnabledTasks();
            filterBuilder.FilterOnlyNotCompletedTasks();
            filterBuilder.FilterOnlyNotRejectedTasks();

            return taskPresenter.GetExecutionTasks(filterBuilder).ToList();
        }
        /// <summary>
        /// Reads a location question's answer as a nullable decimal. Decimal questions give their
        /// answer directly, Numeric questions are converted, and every other question type yields
        /// null. A Numeric question with no answer also gives null, not zero.
        /// </summary>
        private decimal? GetQuestionAnswer(LocationQuestion locationQuestion)
        {
            decimal? answer = null;
            switch (locationQuestion.Type)
            {
                case LocationQuestionType.Decimal:
                    answer = ((Ixritec.BusinessLayer.Locations.DecimalLocationQuestion)locationQuestion).Answer;
                    break;
                case LocationQuestionType.Numeric:
                    // Business layer can't cast to decimal, we have to do it manually.
                    answer = ((Ixritec.BusinessLayer.Locations.NumericLocationQuestion)locationQuestion).Answer == null
                      ? null
                      : (decimal?)((Ixritec.BusinessLayer.Locations.NumericLocationQuestion)locationQuestion).Answer;
                    break;
            }

            return answer;
        }
        /// <summary>
        /// Moves a local activity to the web service. It builds a service-side activity from the
        /// edited data, serialises it to XML and saves it with the current session id. It then
        /// deletes the local record and switches this object over to the service-side wrapper.
        /// </summary>
        private async Task MoveActivityFromDatabaseToService(EditableCustomerActivityData editableActivityData)
        {
            CustomerActivityFromService? activityToAdd = null;
            await CustomTaskScheduler.Schedule(delegate ()
            {
                activityToAdd = new CustomerActivityFromService(editableActivityData, this);
            });
            // A fresh client is built here from the current server base path instead of reusing
            // _webServiceClient.
            ActivityCalendarPlanningWebServiceClient serviceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);

            Ixritec.ApplicationLayer.Core.Security.Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();

            Guid sessionId = token.SessionId;
            string activityXmlString = await activityToAdd!.GetXmlString();
            // The service returns the internal id it assigned. The local activity is deleted only
            // after this call returns, so a save that throws leaves the local copy in place.
            int activityInternalId = await serviceClient.SaveActivity(sessionId, activityXmlString);

            // Remove id to add new.
            await DeleteActivityAsync();

            // The wrapper is replaced only after DeleteActivityAsync has run, so the delete still
            // runs with the old wrapper and with IsFromLocalDatabase true.
            activityToAdd.ActivityInternalId = activityInternalId;

            CustomerActivityWrapper = activityToAdd;
            // Clearing the business-layer reference and the flag together marks the activity as
            // service-backed. SaveActivityDataAsync reads that flag to choose the next save path.
            _customerActivityBl = null;
            IsFromLocalDatabase = false;
        }
        /// <summary>
        /// Moves a service activity into the local database. It deletes the service copy and clears
        /// the travel-time cache for its start day. It then adds a new business-layer activity for
        /// the same customer to the current user's activity collection and copies the edited data
        /// into it. After saving, it swaps the wrapper and business-layer reference, sets
        /// IsFromLocalDatabase and notifies _activityChanged.
        /// </summary>
        private async Task MoveActivityFromServiceToDatabase(EditableCustomerActivityData editableActivityData)
        {
            // Remove id to add new.
            await DeleteActivityAsync();

            // Remove cache.
            await TravelTimeStorage.ClearCacheAsync(Start.Date);

            Ixritec.BusinessLayer.Activities.CustomerActivity? customerActivityToAdd = null;
            BlWrapperCustomerActivity? customerActivityWrapper = null;
            await CustomTaskScheduler.Schedule(delegate ()
            {
                // The collection is loaded with the current user's activities before AddActivity,
                // so the new activity joins that user's set.
                ActivityCollection activityCollection = new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                ActivityCollectionFilterBuilder filterBuilder = new ActivityCollectionFilterBuilder();
                filterBuilder.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                activityCollection.LoadItems(filterBuilder);
                customerActivityToAdd = activityCollection.AddActivity(CustomerActivityWrapper.Customer);
                customerActivityWrapper = new Ixritec.ApplicationLayer.Activities.ExternalActivitySupport.BlWrapperCustomerActivity(customerActivityToAdd);
            });

            // This is awaited outside a scheduler-task, because it schedules its own work.
            await TransferDataToBlActivityAsync(customerActivityWrapper!, editableActivityData);

            await CustomTaskScheduler.Schedule(delegate ()
            {
                // The save happens after the data is filled in, before the
                // wrapper and the business-layer reference are swapped over.
                customerActivityToAdd!.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                // Assigning the wrapper and the business-layer reference in the same delegate as
                // the save keeps both pointing at the newly saved activity.
                CustomerActivityWrapper = customerActivityWrapper!;
                _customerActivityBl = customerActivityToAdd;
            });
            IsFromLocalDatabase = true;

            // Passing null as the old start gives listeners no previous day to refresh.
            if (_activityChanged != null)
            {
                await _activityChanged(this, false, null);
            }
        }
        /// <summary>
        /// Chooses the save path from where the activity lives and who owns the edited data. Local
        /// with an unchanged owner updates the database in place, and service with an owner other
        /// than the current user updates the service. Local data now assigned to someone else moves
        /// to the service. Service data now assigned to the current user moves into the local
        /// database. For example, reassigning a local activity to a colleague takes the third
        /// branch.
        /// </summary>
        private async Task SaveActivityDataAsync(EditableCustomerActivityData editableActivityData)
        {
            if (IsFromLocalDatabase && editableActivityData.User.UserInternalId == ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
            {
                await UpdateActivityInLocalDatabase(editableActivityData);
            }
            else if (!IsFromLocalDatabase && editableActivityData.User.UserInternalId != ApplicationSessionContext.Instance.CurrentUser.UserInternalId)
            {
                await UpdateActivityOnService(editableActivityData);
            }
            else if (IsFromLocalDatabase)
            {
                await MoveActivityFromDatabaseToService(editableActivityData);
            }
            else
            {
                await MoveActivityFromServiceToDatabase(editableActivityData);
            }
        }
        /// <summary>
        /// Guards operations that need this activity to be the session's running one. It throws
        /// InvalidOperationException when no customer activity is running or when the running one
        /// has a different ActivityInternalId.
        /// </summary>
        private void ThrowExceptionIfActivityIsNotCurrentlyRunning()
        {
            if (ApplicationSessionContext.Instance.CurrentCustomerActivity == null || CustomerActivityWrapper.ActivityInternalId != ApplicationSessionContext.Instance.CurrentCustomerActivity.ActivityInternalId)
            {
                throw new InvalidOperationException("Activity is not currently running");
            }
        }

        /// <summary>
        /// Copies edited data into a business-layer activity after enforcing time rules by its
        /// status. Scheduled activities take the new start and end freely. For Confirmed, a user
        /// with permission may move times within the same day, so 09:00 to 14:00 passes, but moving
        /// to the next day throws InvalidDataException. Without permission, any difference throws.
        /// For every other status, any difference throws. Only after these checks are the note,
        /// description, custom fields and cancel proof copied.
        /// </summary>
        private async Task TransferDataToBlActivityAsync(ICustomerActivity customerActivityToAdd, EditableCustomerActivityData editableActivityData)
        {
            if (customerActivityToAdd.Status.Equals(BusinessLayer.Activities.ActivityStatus.Scheduled))
            {
                await customerActivityToAdd.SetStartDateAsync(editableActivityData.Start);
                await customerActivityToAdd.SetEndDateAsync(editableActivityData.End);
            }
            else if (customerActivityToAdd.Status.Equals(BusinessLayer.Activities.ActivityStatus.Confirmed))
            {
                if (await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToEditConfirmedActivityStartTimeAsync())
                {
                    // When the activity has no start yet, the same-day check is skipped and any
                    // new start is accepted.
                    if (customerActivityToAdd.Start.HasValue && customerActivityToAdd.Start.Value.Date != editableActivityData.Start.Date)
                    {
                        // The day of a confirmed activity cannot be changed.
                        throw new InvalidDataException();
                    }

                    await customerActivityToAdd.SetStartDateAsync(editableActivityData.Start);
                    await customerActivityToAdd.SetEndDateAsync(editableActivityData.End);
                }
                else
                {
                    if (customerActivityToAdd.Start != editableActivityData.Start || customerActivityToAdd.End != editableActivityData.End)
                    {
                        // Start and End datetime cannot be changed if the status is Confirmed and employee can't edit.
                        throw new InvalidDataException();
                    }

                }
            }
            else
            {
                if (customerActivityToAdd.Start != editableActivityData.Start || customerActivityToAdd.End != editableActivityData.End)
                {
                    // Start and End datetime cannot be changed for other statuses.
                    throw new InvalidDataException();
                }
            }

            // This cannot be run asynchronously because it is running in a scheduler-task.
            await CustomTaskScheduler.Schedule(delegate ()
            {
                customerActivityToAdd.Note = editableActivityData.Note;

                customerActivityToAdd.Description = editableActivityData.Description;

                customerActivityToAdd.TextField = editableActivityData.TextField;

                customerActivityToAdd.IntegerField = editableActivityData.IntegerField;

                customerActivityToAdd.DecimalField = editableActivityData.DecimalField;

                // CancelReasonProof takes the blob file's name, or null when no cancel photo blob
                // is attached, so a missing blob clears any earlier proof.
                customerActivityToAdd.CancelReasonProof = editableActivityData.CancelPhotoBlobFile?.Name;
            });
        }
        /// <summary>
        /// Updates the local business-layer activity in place. It changes times through the
        /// wrapper, copies the simple fields, codelists and cancel photo, and saves in a scheduler
        /// task. It then synchronises blob uploads and recalculates gamification. When the times or
        /// type changed, it refreshes the calendar and removes hidden trip entries.
        /// </summary>
        private async Task UpdateActivityInLocalDatabase(EditableCustomerActivityData editableActivityData)
        {
            DateTime? oldStart = null;
            bool changeActType = false;

            // Change detection compares against CustomerActivityBl, while the setters below
            // compare against CustomerActivityWrapper.
            bool changeStartOrEnd = editableActivityData.Start != CustomerActivityBl!.Start || editableActivityData.End != CustomerActivityBl.End;
            if (changeStartOrEnd)
            {
                // Remove cache.
                if (CustomerActivityBl!.Start != null)
                {
                    // Both the old start day and the old end day are cleared, so an activity
                    // spanning midnight invalidates two cached days.
                    await TravelTimeStorage.ClearCacheAsync(CustomerActivityBl.Start.Value.Date);
                }

                if (CustomerActivityBl.End != null)
                {
                    await TravelTimeStorage.ClearCacheAsync(CustomerActivityBl.End.Value.Date);

                }
                // oldStart is kept only when the times change, and is later handed to
                // _activityChanged.
                if (CustomerActivityBl.Start != null) oldStart = CustomerActivityBl.Start;
            }

            // Start and End have to be set later due to the calculation in the business layer,
            // because we use the previous Status for the calculation (which is set in business layer async task), so it can't be run asynchronously unfortunately.
            if (editableActivityData.Start != CustomerActivityWrapper.Start || editableActivityData.End != CustomerActivityWrapper.End)
            {
                // Start and end are set separately and only when they differ, so an unchanged
                // value never goes through its setter.
                if (editableActivityData.Start != CustomerActivityWrapper.Start)
                {
                    await CustomerActivityWrapper.SetStartDateAsync(editableActivityData.Start);
                }
                if (editableActivityData.End != CustomerActivityWrapper.End)
                {
                    await CustomerActivityWrapper.SetEndDateAsync(editableActivityData.End);
                }
            }

            // These simple text and number fields are assigned outside the scheduler, and only
            // when they differ.
            if (editableActivityData.Description != CustomerActivityBl!.Description)
            {
                CustomerActivityBl!.Description = editableActivityData.Description;
            }
            if (editableActivityData.Note != CustomerActivityBl!.Note)
            {
                CustomerActivityBl!.Note = editableActivityData.Note;
            }
            if (editableActivityData.TextField != CustomerActivityBl!.TextField)
            {
                CustomerActivityBl!.TextField = editableActivityData.TextField;
            }
            if (editableActivityData.IntegerField != CustomerActivityBl!.IntegerField)
            {
                CustomerActivityBl!.IntegerField = editableActivityData.IntegerField;
            }
            if (editableActivityData.DecimalField != CustomerActivityBl!.DecimalField)
            {
                CustomerActivityBl!.DecimalField = editableActivityData.DecimalField;
            }

            await CustomTaskScheduler.Schedule(delegate ()
            {
                // The type, purpose, priority and codelist values are set inside the scheduler
                // because they are read from business-layer data.
                changeActType = !EqualsCodelist(CustomerActivityBl!.Type, editableActivityData.Type);
                if (changeActType)
                {
                    CustomerActivityBl!.Type = editableActivityData.Type?.BlCodelistItem;
                }
                if (!EqualsCodelist(CustomerActivityBl!.Purpose, editableActivityData.Purpose))
                {
                    CustomerActivityBl!.Purpose = editableActivityData.Purpose?.BlCodelistItem;
                }
                // Priority and the six codelist values are assigned every time, and a null
                // application-layer value clears the business-layer value. Priority is converted
                // by a direct enum cast, so both enums must share numeric values.
                CustomerActivityBl!.Priority = (BusinessLayer.Activities.ActivityPriority)editableActivityData.Priority;
                CustomerActivityBl!.Codelist1Value = editableActivityData.Codelist1Value?.BlCodelistItem;
                CustomerActivityBl!.Codelist2Value = editableActivityData.Codelist2Value?.BlCodelistItem;
                CustomerActivityBl!.Codelist3Value = editableActivityData.Codelist3Value?.BlCodelistItem;
                CustomerActivityBl!.Codelist4Value = editableActivityData.Codelist4Value?.BlCodelistItem;
                CustomerActivityBl!.Codelist5Value = editableActivityData.Codelist5Value?.BlCodelistItem;
                CustomerActivityBl!.Codelist6Value = editableActivityData.Codelist6Value?.BlCodelistItem;
            });

            // The photo branch runs when the stored proof name differs from the attached blob's
            // name, or when no proof is stored but a new CancelPhoto exists. With a CancelPhoto, a
            // new high-definition photo blob is created through _blobUploader and its name becomes
            // the proof. Without one, the proof is cleared.
            if (CustomerActivityBl!.CancelReasonProof != editableActivityData.CancelPhotoBlobFile?.Name || (CustomerActivityBl!.CancelReasonProof == null && editableActivityData.CancelPhoto != null))
            {
                if (editableActivityData.CancelPhoto != null)
                {
                    BlobFile cancelPhoto = await BlobFile.CreateNewPhotoAsync(_blobUploader, editableActivityData.CancelPhoto, StandardizedPhotoResizingType.HighDefinition);
                    editableActivityData.CancelPhotoBlobFile = cancelPhoto;
                    CustomerActivityBl!.CancelReasonProof = cancelPhoto.Name;
                }
                else
                {
                    CustomerActivityBl!.CancelReasonProof = null;
                }
            }

            // Save is ran in scheduler-task, therefore we have to do this.
            await CustomTaskScheduler.Schedule(delegate ()
            {
                _customerActivityBl!.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            });
            // Blob synchronisation runs after the save, when the activity already refers to any
            // new photo blob name.
            await _blobUploader.BackgroundSynchronizationAsync();

            // Gamification is recalculated for this activity as an Appointment after every local
            // save, whether or not anything changed.
            await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Appointment, this.ActivityInternalId);

            if (changeStartOrEnd || changeActType)
            {
                // The calendar callback fires only when the edited data allows a calendar refresh
                // and a callback is registered. The hidden-trip cleanup below runs regardless of
                // that permission.
                if (editableActivityData.AllowedRefreshCalendar && _activityChanged != null)
                {
                    await _activityChanged(this, false, oldStart);
                }
                // After any time or type change, the activity's hidden trip entries are removed.
                await HiddenTripItemStorage.Instance.DeleteHiddenActivitiesAsync(new List<Activity> { this });
            }
        }
        /// <summary>
        /// Updates a service-backed activity. It detects time and type changes against the wrapper
        /// and clears the travel-time cache days. It sends the wrapper's XML merged with the edits
        /// to the service, then copies the edits into the wrapper. Unlike the local path, it does
        /// no photo upload, gamification recalculation or hidden-trip cleanup.
        /// </summary>
        private async Task UpdateActivityOnService(EditableCustomerActivityData editableActivityData)
        {
            DateTime? oldStart = null;
            bool changeActType = false;

            await CustomTaskScheduler.Schedule(delegate ()
            {
                // Only the type comparison runs in the scheduler here; start and end are compared
                // directly on the wrapper.
                changeActType = !EqualsCodelist(CustomerActivityWrapper.Type, editableActivityData.Type);
            });

            bool changeStartOrEnd = editableActivityData.Start != CustomerActivityWrapper.Start || editableActivityData.End != CustomerActivityWrapper.End;
            if (changeStartOrEnd)
            {
                // Remove cache.
                if (CustomerActivityWrapper.Start != null)
                {
                    await TravelTimeStorage.ClearCacheAsync(CustomerActivityWrapper.Start.Value.Date);
                }

                if (CustomerActivityWrapper.End != null)
                {
                    await TravelTimeStorage.ClearCacheAsync(CustomerActivityWrapper.End.Value.Date);
                }

                if (CustomerActivityWrapper.Start != null)
                {
                    oldStart = CustomerActivityWrapper.Start;
                }
            }

            ActivityCalendarPlanningWebServiceClient serviceClient = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);

            Ixritec.ApplicationLayer.Core.Security.Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();

            Guid sessionId = token.SessionId;
            // This path is reached only when IsFromLocalDatabase is false. There the wrapper is a
            // CustomerActivityFromService, as MoveActivityFromDatabaseToService sets it; any other
            // type would make this cast throw InvalidCastException.
            string activityXmlString = ((CustomerActivityFromService)CustomerActivityWrapper).GetXmlString(editableActivityData);
            // The returned id is not used. The wrapper's data is updated only after this call
            // returns, so a call that throws leaves the wrapper unchanged.
            await serviceClient.SaveActivity(sessionId, activityXmlString);

            ((CustomerActivityFromService)CustomerActivityWrapper).TransferDataFromEditableActivityData(editableActivityData);

            if (changeStartOrEnd || changeActType)
            {
                if (editableActivityData.AllowedRefreshCalendar && _activityChanged != null)
                {
                    await _activityChanged(this, false, oldStart);
                }
            }
        }

        /// <summary>
        /// Reads the activity background synchronisation mode from the current user's
        /// configuration.
        /// </summary>
        private async Task<ActivityBackgroundSynchronizationMode> GetActivityEndBackgroundSynchronizationModeAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetActivityBackgroundSynchronizationModeAsync();
        }
        /// <summary>
        /// Reads the general background synchronisation mode from the current user's configuration.
        /// It is static because it uses no instance state.
        /// </summary>
        private static async Task<BackgroundSynchronizationMode> GetBackgroundSynchronizationModeAsync()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetBackgroundSynchronizationModeAsync();
        }
    }
}
