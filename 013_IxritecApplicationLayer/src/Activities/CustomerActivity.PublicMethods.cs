/*
 * Gives a customer activity its async public operations: presenters for orders, final orders,
 * locations and planograms, label and codelist lookups, a location summary with per-question sums,
 * saving edited data, and two ways of cancelling. Most methods set a local variable inside a
 * lambda passed to CustomTaskScheduler.Schedule, await it, and then return or wrap that local. The
 * business objects are reached through CustomerActivityWrapper, CustomerActivityBl and the current
 * user of ApplicationSessionContext. Many entry points first call
 * ThrowExceptionIfActivityIsNotCurrentlyRunning and/or a permission check, and the failed checks
 * shown here throw InvalidOperationException with no message. CancelActivityAsync moves the
 * activity to Cancelled, either saving it locally or sending it to the calendar planning web
 * service, while CancelInProgressActivityAsync reverts an in-progress activity to Scheduled or
 * Confirmed once CanCancelInProgressActivityAsync allows it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService;
using Ixritec.ApplicationLayer.Activities.ActivityActionsValidations;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Core.Security;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Locations;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.Monitorings;
using Ixritec.ApplicationLayer.Monitorings.Import;
using Ixritec.BusinessLayer.Activities;
using BlActivities = Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Locations;
using BlLocations = Ixritec.BusinessLayer.Locations;
using Ixritec.BusinessLayer.Codelists;
using System;
using OperationCode = Ixritec.BusinessLayer.OperationLogs.OperationCode;
using Ixritec.ApplicationLayer.Planograms;
using BlPlanograms = Ixritec.BusinessLayer.Planograms;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;
using Location = Ixritec.ApplicationLayer.Locations.Location;
using FinalOrder = Ixritec.ApplicationLayer.Documents.Orders.FinalOrder;

using BlUsers = Ixritec.BusinessLayer.Users;
using Ixritec.ApplicationLayer.Forms;
using BlForms = Ixritec.BusinessLayer.Forms;

namespace Ixritec.ApplicationLayer.Activities
{
	public partial class CustomerActivity : Activity
	{
        /// <summary>
        /// Needs a running activity. The filter keeps final orders created by the current user on
        /// this activity, and a full-text filter is added only when the search has non-whitespace
        /// text, so null, empty or blank input lists every such order.
        /// </summary>
        public async Task<FinalOrdersListPresenter> GetFinalOrdersListPresenterAsync(string fullTextSearch = null)
        {
            ThrowExceptionIfActivityIsNotCurrentlyRunning();
            FinalOrdersListPresenter result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var finalOrdersFilter = new FinalOrderCollectionFilterBuilder();
                finalOrdersFilter.FilterFinalOrdersCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                finalOrdersFilter.FilterFinalOrdersCreatedOnActivity(CustomerActivityBl);
                
                if (!string.IsNullOrWhiteSpace(fullTextSearch))
                {
                    finalOrdersFilter.FilterFinalOrdersUsingFulltext(fullTextSearch);
                }

                // The customer's FinalOrders collection is loaded in place with the filter, and
                // that same reference goes to the presenter, which maps each item to a FinalOrder
                // built with false and null.
                var finalOrders = CustomerActivityWrapper.Customer.FinalOrders;
                finalOrders.LoadItems(finalOrdersFilter);

                result = new FinalOrdersListPresenter(finalOrders, x => new FinalOrder(x, false, null));
            });
            return result;
        }

        /// <summary>
        /// Reads a static label from the business-layer Activity type, so the result does not
        /// depend on this instance's data.
        /// </summary>
        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlActivities.Activity.IntegerFieldLabel;
            });
            return result;
        }

        /// <summary>
        /// Reschedulable exactly when CanReorderActivityInternalAsync says the activity can be
        /// reordered.
        /// </summary>
        public override async Task<bool> GetIsReschedulableAsync()
        {
            return await CanReorderActivityInternalAsync();
        }

        /// <summary>
        /// The permission check runs before any scheduled work, so a user without it gets the
        /// exception and nothing is loaded.
        /// </summary>
        public async Task<LocationListPresenter> GetLocationsAsync()
        {
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewLocationsAsync())
            {
                throw new InvalidOperationException();
            }

            var locationsToList = new List<Location>();
            await CustomTaskScheduler.Schedule(() =>
            {
                LocationCollection locations = CustomerActivityWrapper.Customer.GetLocations(CustomerActivityBl);
                locations.LoadItems();
                // Each loaded location is wrapped by its IsReadOnly flag: writable ones become
                // EditableLocation, which also gets the whole collection and false, and read-only
                // ones become ReadOnlyLocation, keeping the collection's enumeration order.
                foreach (var location in locations)
                {
                    if (!location.IsReadOnly)
                    {
                        locationsToList.Add(new EditableLocation(location, locations, false));
                    }
                    else
                    {
                        locationsToList.Add(new ReadOnlyLocation(location));
                    }
                }
            });
            return new LocationListPresenter(this, locationsToList);
        }

        /// <summary>
        /// Builds one summary per location from GetLocationsForSummary, plus grand totals. For each
        /// location it counts POS materials, loaded elements and the products from
        /// GetLocationProducts, and for every product question that is kept it sums the answer
        /// values per LocationQuestionInternalId.
        /// </summary>
        public async Task<LocationSummaryCollectionPresenter> GetLocationsSummaryAsync()
        {
            int totalSumPosMaterials = 0;
            int totalSumElements = 0;
            int totalSumProducts = 0;
            Dictionary<int, decimal> totalSumQuestionsCollection = new Dictionary<int, decimal>();
            var formattedLocationSummaries = new List<LocationSummary>();
            // Summaries are built later, as deferred constructors, because question ids seen at
            // later locations must still appear in earlier locations' rows.
            var pendingSummaries = new List<Func<LocationSummary>>();
            // Maps each question id to the text of the first question met with that id; later
            // texts for the same id are ignored.
            var questionNames = new Dictionary<int, string>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var blEditableLocations = GetLocationsForSummary();
                foreach (var blLoc in blEditableLocations)
                {
                    var posMaterialsCount = GetLocationPosMaterialsCount(blLoc);
                    totalSumPosMaterials += posMaterialsCount;
                    var locElementCol = blLoc.Elements;
                    locElementCol.LoadItems();
                    var locElemCount = locElementCol.Count();
                    totalSumElements += locElemCount;
                    var products = GetLocationProducts(locElementCol);
                    Dictionary<int, decimal> questionsCollection = new Dictionary<int, decimal>();
                    int productsCount = 0;
                    foreach (var product in products)
                    {
                        productsCount++;
                        var productQuestions = product.Questions;
                        productQuestions.LoadItems();
                        // One-from-many questions are left out of the summary, so they add nothing to any
                        // location's sums or to the grand totals.
                        var productQuestionsFiltered = productQuestions.Where(q => (q.Type != LocationQuestionType.OneFromMany));
                        foreach (var question in productQuestionsFiltered)
                        {
                            var locationQuestionId = question.LocationQuestionInternalId;

                            if (!questionNames.ContainsKey(locationQuestionId))
                            {
                                questionNames.Add(locationQuestionId, question.QuestionText);
                            }

                            // A null answer adds 0, but the id is still recorded for this
                            // location, so it shows up with a sum of 0 rather than missing.
                            var answer = GetQuestionAnswer(question);

                            // Per-location sum by id: two products at one location answering 3 and
                            // 4 to question id 7 leave questionsCollection[7] at 7.
                            decimal partialResult = default(decimal);
                            if (questionsCollection.ContainsKey(locationQuestionId))
                            {
                                partialResult = questionsCollection[locationQuestionId];
                            }
                            else
                            {
                                questionsCollection.Add(locationQuestionId, partialResult);
                            }
                            partialResult += (answer == null) ? 0 : answer.Value;
                            questionsCollection[locationQuestionId] = partialResult;
                        }
                    }
                    // totalSumProducts counts products per location, so a product met at two
                    // locations is counted twice.
                    totalSumProducts += productsCount;

                    // The per-location sums are passed once all locations are read, one per
                    // question id in the order of the question names, with 0 for ids not met here.
                    pendingSummaries.Add(() => new LocationSummary(blLoc, posMaterialsCount, locElemCount, productsCount, AlignToQuestionNames(questionsCollection, questionNames)));

                    // Adds this location's per-id sums into the grand totals: id 7 summing to 7 at
                    // location A and 2 at location B gives a total of 9. Ids enter the totals in
                    // the same first-seen order in which they enter questionNames.
                    foreach (var kvp in questionsCollection)
                    {
                        var key = kvp.Key;
                        decimal sum = default(decimal);
                        if (totalSumQuestionsCollection .ContainsKey(key))
                        {
                            sum = totalSumQuestionsCollection[key];
                        }
                        else
                        {
                            totalSumQuestionsCollection.Add(key,sum);
                        }

                        sum += kvp.Value;
                        totalSumQuestionsCollection[key] = sum;
                    }
                }
                // Runs the deferred constructors in location order now that questionNames holds
                // every id.
                formattedLocationSummaries.AddRange(pendingSummaries.Select(p => p()));
            });
            // The presenter receives the question texts and the per-id grand totals as two
            // separate value collections, both filled from dictionaries whose ids were added in
            // first-seen order.
            var presenter = new LocationSummaryCollectionPresenter(
                formattedLocationSummaries, 
                questionNames.Values,
                totalSumPosMaterials, 
                totalSumElements, 
                totalSumProducts,
                totalSumQuestionsCollection.Values);
            return presenter;
        }

        /// <summary>
        /// Returns one value per id in questionNames, in that dictionary's key order, using the
        /// location's sum or 0. For example, names for ids 7 and 9 with sums holding only 9 → 2
        /// gives the values 0 and 2.
        /// </summary>
        private static Dictionary<int, decimal>.ValueCollection AlignToQuestionNames(Dictionary<int, decimal> sums, Dictionary<int, string> questionNames)
        {
            var aligned = new Dictionary<int, decimal>();
            foreach (var id in questionNames.Keys)
            {
                decimal value;
                aligned.Add(id, sums.TryGetValue(id, out value) ? value : 0);
            }
            return aligned.Values;
        }

        /// <summary>
        /// Checks that the activity is running, then the order-view permission. It wraps the
        /// business customer inside scheduled work and hands it to the presenter with false.
        /// </summary>
        public async Task<OrdersPresenter> GetOrdersPresenterAsync()
        {
            ThrowExceptionIfActivityIsNotCurrentlyRunning();

            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewOrdersAsync())
            {
                throw new InvalidOperationException();
            }

            Customers.Customer customer = null;
            {
                await CustomTaskScheduler.Schedule(() => { customer = new Customers.Customer(CustomerActivityWrapper.Customer); });
            }

            return new OrdersPresenter(customer, false);
        }

        /// <summary>
        /// After the running and permission checks, no scheduled work is needed. The presenter gets
        /// this activity and loads what it needs itself.
        /// </summary>
        public async Task<PlanogramsListPresenter> GetPlanogramsListPresenterAsync()
        {
            ThrowExceptionIfActivityIsNotCurrentlyRunning();
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewPlanogramsAsync())
            {
                throw new InvalidOperationException();
            }
            return new PlanogramsListPresenter(this);
        }

        /// <summary>
        /// Returns null when the wrapper has no purpose, and a plain CodelistItem otherwise.
        /// </summary>
        public override async Task<CodelistItem> GetPurposeAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = (CustomerActivityWrapper.Purpose != null) ? new CodelistItem(CustomerActivityWrapper.Purpose) : null;
            });
            return result;
        }

        /// <summary>
        /// The reason is wrapped as ActivityNoVisitReasonCodelistItem and returned as its base
        /// CodelistItem type. The result is null when no reason is set.
        /// </summary>
        public override async Task<CodelistItem> GetNoVisitReasonAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = (CustomerActivityWrapper.NoVisitReason != null) ? new ActivityNoVisitReasonCodelistItem(CustomerActivityWrapper.NoVisitReason) : null;
            });
            return result;
        }

        public async Task<Forms.FormDefinition> GetServiceRequestDefinitionAsync()
        {
            // The permission check comes before the running check here. A user without permission
            // therefore gets the permission exception even for an activity that is not running.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewServiceRequestAsync())
            {
                throw new InvalidOperationException();
            }

			Ixritec.BusinessLayer.Forms.FormDefinition formDefinition = null;
			
			ThrowExceptionIfActivityIsNotCurrentlyRunning();
			// The current business user is read once before scheduling, and the lambda uses that
			// captured user.
			BlUsers.User user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
			await CustomTaskScheduler.Schedule(() =>
				{
					formDefinition = user.GetServiceRequestDefinition(CustomerActivityBl);
				});

			// Returns null when the user has no service request definition for this activity.
			return formDefinition != null ? new Forms.FormDefinition(formDefinition) : null;
        }

        /// <summary>
        /// Needs a running activity. The start time is taken from the wrapper inside scheduled
        /// work.
        /// </summary>
        public async Task<DateTime> GetStartOfInProgressActivityAsync()
        {
            ThrowExceptionIfActivityIsNotCurrentlyRunning();
            var startDate = default(DateTime);

            await CustomTaskScheduler.Schedule(() =>
            {
                startDate = CustomerActivityWrapper.StartOfInProgressActivity;
            });
            return startDate;
        }

        public async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = BlActivities.Activity.TextFieldLabel;
            });
            return result;
        }

        /// <summary>
        /// Unlike GetLocationsAsync, a missing permission returns false instead of throwing.
        /// Otherwise the result is true when at least one of the customer's locations for this
        /// activity passes the editable-location filter.
        /// </summary>
        public async Task<bool> WasLocationCreatedAsync()
        {
            var result = false;

            if (await ApplicationSessionContext.Instance.CurrentUser.Permissions
                .HasPermissionToViewLocationsAsync())
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    LocationCollection temp = CustomerActivityWrapper.Customer.GetLocations(CustomerActivityBl);
                    var filter = new LocationCollectionFilterBuilder();
                    filter.FilterEditableLocations();
                    temp.LoadItems(filter);
                    result = temp.Any();
                });
            }

            return result;
        }

        /// <summary>
        /// Returns false without the planogram-view permission. Otherwise it is true when the
        /// filter finds at least one planogram edited on this activity. The collection is taken
        /// from the _customerActivityBl field's customer, with the CustomerActivityBl property
        /// passed in.
        /// </summary>
        public async Task<bool> WasPlanogramCreatedAsync()
        {
            var result = false;
            if (await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewPlanogramsAsync())
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var filter = new BlPlanograms.PlanogramCollectionFilterBuilder();
                    filter.FilterOnlyEditedPlanogramsOnActivity(this.CustomerActivityBl);
                    var planogramCollBl = _customerActivityBl.Customer.GetPlanograms(CustomerActivityBl);
                    planogramCollBl.LoadItems(filter);
                    result = planogramCollBl.Any();
                });
            }
            return result;
        }

        /// <summary>
        /// Returns null when the wrapper has no type.
        /// </summary>
        public override async Task<ActivityTypeCodelistItem> GetTypeAsync()
        {
            ActivityTypeCodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The item carries whether the type has the OnLocation flag set.
                result = (CustomerActivityWrapper.Type != null) ? new ActivityTypeCodelistItem(CustomerActivityWrapper.Type, CustomerActivityWrapper.Type.Flags.IsSet(ActivityTypeFlags.OnLocation)) : null;
            });
            return result;
        }

        /// <summary>
        /// The user id stored in the edited data is compared with the activity's current user from
        /// GetUserAsync. A different id is rejected with ArgumentException unless CanChangeUser,
        /// and in that case nothing is saved.
        /// </summary>
        public async Task<RequestActivityServiceResultType> SaveEditableActivityDataAsync(EditableCustomerActivityData editableActivityData)
        {
            int oldUserInternalId = editableActivityData.User.UserInternalId;
            User user = await GetUserAsync();

            if (oldUserInternalId != user.UserInternalId && !CanChangeUser)
            {
                throw new ArgumentException("Can't change the user for this activity.");
            }

            // The save runs inside _activityRepository.Execute, and whatever result type that call
            // reports is returned unchanged.
            return await _activityRepository.Execute(async () =>
            {
                await SaveActivityDataAsync(editableActivityData);
            });
        }


        /// <summary>
        /// Handles the answers one after another. Each one is submitted for digital merchandising
        /// only when its own check allows it, and each submit is awaited before the next answer is
        /// checked.
        /// </summary>
        public async Task SubmittNonSubbittedMonitoringAnswersAsync()
        {
            var editableMonitoringAnswer = await GetCurrentMonitoringAnswersWithDigitalProcessStatusNotMarked();

            foreach (var curEditableMonitoringAnswer in editableMonitoringAnswer)
            {
                if (await curEditableMonitoringAnswer.CanSubmitMonitoringForDigitalMerchandisingAsync())
                {
                    await curEditableMonitoringAnswer.SubmitMonitoringForDigitalMerchandisingAsync();
                }
            }
        }

        /// <summary>
        /// Checks whether the activity may move to Cancelled without changing it. An already
        /// cancelled activity yields only WrongActivityStatus and skips the business validation.
        /// </summary>
        public async Task<CancelActivityValidation> CanCancelActivityAsync()
        {
            var failedValidations = new List<CancelActivityValidationFailure>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (CustomerActivityWrapper.Status == BusinessLayer.Activities.ActivityStatus.Cancelled)
                {
                    failedValidations.Add(CancelActivityValidationFailure.WrongActivityStatus);
                    return;
                }

                var result = CustomerActivityWrapper.Validate(BusinessLayer.Activities.ActivityStatus.Cancelled, null);
                if (!result.Result)
                {
                    // Turns business failure ids into this layer's cancel failures. Any id other
                    // than the three mapped ones throws InvalidOperationException inside the
                    // scheduled work.
                    failedValidations.AddRange(result.FailedValidations.Select(x =>
                    {
                        switch (x.Identification)
                        {
                            case BlActivities.CustomerActivityValidationFailure.WrongActivityStatusOperation:
                                return CancelActivityValidationFailure.WrongActivityStatus;
                            case BlActivities.CustomerActivityValidationFailure.NoVisitReasonNotFilled:
                                return CancelActivityValidationFailure.NoVisitReasonNotFilled;
                            case BlActivities.CustomerActivityValidationFailure.NoVisitPhotoNotFilled:
                                return CancelActivityValidationFailure.NoVisitPhotoNotFilled;
                            default:
                                throw new InvalidOperationException();
                        }
                    }));
                }
            });
            return new CancelActivityValidation(this, failedValidations);
        }

        /// <summary>
        /// Only an InProgress activity can be reverted; any other status yields WrongActivityStatus
        /// alone, and statusToCancel stays null.
        /// </summary>
        public async Task<CancelInProgressActivityValidation> CanCancelInProgressActivityAsync()
        {
            var failedValidations = new List<CancelInProgressActivityValidationFailure>();
            BusinessLayer.Activities.ActivityStatus? statusToCancel = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (CustomerActivityWrapper.Status != BusinessLayer.Activities.ActivityStatus.InProgress)
                {
                    failedValidations.Add(CancelInProgressActivityValidationFailure.WrongActivityStatus);
                    return;
                }

                var validatedResult = false;
                // Scheduled is tried first and Confirmed second. The first status that validates
                // becomes the target that CancelInProgressActivityAsync applies.
                var firstStatusValidation = CustomerActivityWrapper.Validate(BusinessLayer.Activities.ActivityStatus.Scheduled, null);

                if (firstStatusValidation.Result)
                {
                    statusToCancel = BusinessLayer.Activities.ActivityStatus.Scheduled;
                    validatedResult = true;
                }
                else if (CustomerActivityWrapper.Validate(BusinessLayer.Activities.ActivityStatus.Confirmed, null).Result)
                {
                    statusToCancel = BusinessLayer.Activities.ActivityStatus.Confirmed;
                    validatedResult = true;
                }

                if (!validatedResult)
                {
                    // When neither status validates, only the failures from the Scheduled attempt
                    // are reported. Ids other than the two mapped ones throw
                    // InvalidOperationException.
                    failedValidations.AddRange(firstStatusValidation.FailedValidations.Select(x =>
                    {
                        switch (x.Identification)
                        {
                            case BlActivities.CustomerActivityValidationFailure.WrongActivityStatusOperation:
                                return CancelInProgressActivityValidationFailure.WrongActivityStatus;
                            case BlActivities.CustomerActivityValidationFailure.CannotRevertActivityDueToAlreadyExistingRelatedObjects:
                                return CancelInProgressActivityValidationFailure.CannotRevertActivityDueToAlreadyExistingRelatedObjects;
                            default:
                                throw new InvalidOperationException();
                        }
                    }));
                }
            });

            return new CancelInProgressActivityValidation(failedValidations, statusToCancel);
        }

        /// <summary>
        /// Validates the move to Cancelled and then takes one of two paths. A local-database
        /// activity is changed, saved and logged inside the first scheduled block. A service
        /// activity is sent to the calendar planning web service afterwards. Failed validations are
        /// mapped the same way as in CanCancelActivityAsync, and nothing is changed in that case.
        /// </summary>
        public async Task<CancelActivityValidation> CancelActivityAsync()
        {
            BusinessLayer.Activities.ActivityStatus? previousStatus = null;

            var canceledActivityFromLocalDatabase = false;
            List<CancelActivityValidationFailure> failedValidations = new List<CancelActivityValidationFailure>();
            ICustomerActivityValidation customerActivityValidation = null;



            await CustomTaskScheduler.Schedule(() =>
            {
                // The previous status is captured before any change so that
                // ExecuteAfterChangeStatus later receives the status the activity had before
                // cancelling.
                previousStatus = CustomerActivityWrapper.Status;
                customerActivityValidation = CustomerActivityWrapper.Validate(BusinessLayer.Activities.ActivityStatus.Cancelled, null);
                if (customerActivityValidation.Result)
                {
                    if (IsFromLocalDatabase)
                    {
                        // For a Confirmed or Scheduled activity with no reason set, a reason is
                        // filled in automatically only when exactly one candidate without a
                        // mandatory photo exists. With zero or several candidates, the reason
                        // stays empty.
                        if (previousStatus == BusinessLayer.Activities.ActivityStatus.Confirmed || previousStatus == BusinessLayer.Activities.ActivityStatus.Scheduled)
                        {
                            if (CustomerActivityWrapper.NoVisitReason == null)
                            {
                                var noVisitReasonCodelists = BlActivities.Activity.NoVisitReasonPossibleValues;
                                var filterBuilder = new NoVisitReasonCodelistItemCollectionFilterBuilder();
                                filterBuilder.FilterCodelistsWithoutMandatoryPhotoOnly();
                                noVisitReasonCodelists.LoadItems(filterBuilder);
                                if (noVisitReasonCodelists.Count == 1)
                                {
                                    CustomerActivityWrapper.NoVisitReason = noVisitReasonCodelists.First();
                                }
                            }
                        }
                        CustomerActivityWrapper.Status = BusinessLayer.Activities.ActivityStatus.Cancelled;
                        // The cancelled state is saved under the current business user. Then the
                        // cancel is logged against the previous operation log, and the activity's
                        // step-state settings are cleared.
                        CustomerActivityWrapper.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, null);
                        canceledActivityFromLocalDatabase = true;
                        BusinessLayer.OperationLogs.OperationLog oppLog = GetPreviousActivityOperationLog();
                        _operationLog.Log(OperationCode.ActivityCanceled, ActivityInternalId, null, oppLog, null);
                        ActivityStepStateSettings.Instance.ClearActivityStepRelatedObjectStatesSettings(this);

                        
                    }
                }
                else
                {
                    failedValidations.AddRange(customerActivityValidation.FailedValidations.Select(x =>
                    {
                        switch (x.Identification)
                        {
                            case BlActivities.CustomerActivityValidationFailure.WrongActivityStatusOperation:
                                return CancelActivityValidationFailure.WrongActivityStatus;
                            case BlActivities.CustomerActivityValidationFailure.NoVisitReasonNotFilled:
                                return CancelActivityValidationFailure.NoVisitReasonNotFilled;
                            case BlActivities.CustomerActivityValidationFailure.NoVisitPhotoNotFilled:
                                return CancelActivityValidationFailure.NoVisitPhotoNotFilled;
                            default:
                                throw new InvalidOperationException();
                        }
                    }));
                }
            });

            // The travel time cache for the activity's start is cleared only after a successful
            // local cancellation.
            if (customerActivityValidation.Result && IsFromLocalDatabase)
            {
                await TravelTimeStorage.ClearCacheAsync(Start);
            }

            // Listeners are notified, with true and null, only when the local save actually
            // happened.
            if (canceledActivityFromLocalDatabase && _activityChanged != null)
            {
                await _activityChanged(this, true, null);
            }

            // Application settings are cleared after any successful validation, on both the local
            // and the service path.
            if (customerActivityValidation.Result)
            {
                ClearApplicationSettings();
            }
 
            // On the service path, the status is set to Cancelled before the XML is built, so the
            // saved activity carries the new status. If the web service call throws, the log entry
            // and the remaining steps are skipped.
            if (customerActivityValidation.Result && !IsFromLocalDatabase)
            {
                Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                CustomerActivityWrapper.Status = BusinessLayer.Activities.ActivityStatus.Cancelled;
                var customerAtivityXml = await ((CustomerActivityFromService)CustomerActivityWrapper).GetXmlString();
                ActivityCalendarPlanningWebServiceClient activityCalendarPlanningWebService = new ActivityCalendarPlanningWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
                await activityCalendarPlanningWebService.SaveActivity(token.SessionId, customerAtivityXml);

				await CustomTaskScheduler.Schedule(() =>
				{
					BusinessLayer.OperationLogs.OperationLog oppLog = GetPreviousActivityOperationLog();
					_operationLog.Log(OperationCode.ActivityCanceled, ActivityInternalId, null, oppLog, null);
				});
            }
            // For a service activity, OriginalStatus is set to the now cancelled status. After a
            // successful validation on either path, the captured previous status is passed to
            // ExecuteAfterChangeStatus.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (customerActivityValidation.Result)
                {
                    if (!IsFromLocalDatabase)
                    {
                        ((CustomerActivityFromService)CustomerActivityWrapper).OriginalStatus = CustomerActivityWrapper.Status;
                    }
                    if (previousStatus != null)
                    {
                        ExecuteAfterChangeStatus((BusinessLayer.Activities.ActivityStatus)previousStatus);
                    }
                }
            });

            // The failure list is empty when validation passed.
            return new CancelActivityValidation(this, failedValidations);
        }

        /// <summary>
        /// Reuses CanCancelInProgressActivityAsync and acts only when it succeeds. The status is
        /// set to the chosen Scheduled or Confirmed, the activity is saved,
        /// ExecuteAfterChangeStatus gets the previous status, and automatic tasks are deleted.
        /// </summary>
        public async Task<CancelInProgressActivityValidation> CancelInProgressActivityAsync()
        {
            var result = await CanCancelInProgressActivityAsync();

            if (result.Result)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    BusinessLayer.Activities.ActivityStatus? previousStatus = CustomerActivityWrapper.Status;
                    CustomerActivityWrapper.Status = result.StatusToCancel.Value;
                    CustomerActivityWrapper.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser, null);
                    
                    ExecuteAfterChangeStatus((BusinessLayer.Activities.ActivityStatus)previousStatus);

                    DeleteAutomaticTasks();
                });

                // After the scheduled work, the current activity is cleared, then the product
                // basket context with Finished, then the monitoring photo import context, then
                // step-state and application settings. The validation result is returned unchanged
                // in every case.
                await ApplicationSessionContext.Instance.SetCurrentActivityAsync(null);
                await ProductBasket.Instance.ClearActivityContextAsync(ClearActivityStatus.Finished);
                await MonitoringImportPhotoRepository.Instance.ClearActivityContextAsync();
                ActivityStepStateSettings.Instance.ClearActivityStepRelatedObjectStatesSettings(this);
                ClearApplicationSettings();
            }

            return result;
        }    
    }
}
