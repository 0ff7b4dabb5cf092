/*
 * Decides whether an activity may move from its current status to a requested one, collecting
 * failures into a validation result rather than stopping at the first. The customer-activity
 * overload branches on the requested status. It combines transition rules with database lookups
 * (related records, in-progress activities, mandatory forms, monitorings and tasks, receivables,
 * orders) and a distance check against the customer's position and safety radius. The non-customer
 * overload runs a smaller set of field, status and type checks and sets an overall result flag.
 * Each helper loads one filtered collection or runs one query and reduces it to a boolean.
 * CheckFields is created on first use and shared by both overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities.Repository
{
   internal class ValidationRepository
   {
      /// <summary>
      /// Returns a row when any listed table has at least one record whose APP_ID equals the
      /// activity id. IsAnyObjectOnActivity only tests whether a row came back, so adding a table
      /// here widens the check that blocks reverting an in-progress activity.
      /// </summary>
      private const string IsAnyObjectOnActivityStatement = @"
         select 1 from Order_tab where Order_tab.APP_ID = @activityId
         union
         select 1 from FormAnswer where FormAnswer.APP_ID = @activityId
         union
         select 1 from TaskLog where TaskLog.APP_ID = @activityId
         union
         select 1 from MonitoringAns where MonitoringAns.APP_ID = @activityId
         union
         select 1 from LocationData where LocationData.APP_ID = @activityId
         union
         select 1 from AppointmentStepFulfillment where AppointmentStepFulfillment.APP_ID = @activityId
         union
         select 1 from PlanogramFulFillment where PlanogramFulFillment.APP_ID = @activityId
         union
         select 1 from POSAudit where POSAudit.APP_ID = @activityId
         union
         select 1 from BookingSheetOrderHeader where BookingSheetOrderHeader.APP_ID = @activityId
         union
         select 1 from Payment where Payment.APP_ID = @activityId
         union
         select 1 from ProdMove where ProdMove.APP_ID = @activityId
         union
         select 1 from ReceivablePayment where ReceivablePayment.APP_ID = @activityId
         union
         select 1 from SBTAudit where SBTAudit.APP_ID = @activityId
         union
         select 1 from UserCosts where UserCosts.App_ID = @activityId
         union
         select 1 from BookingSheetLog where BookingSheetLog.APP_ID = @activityId";

      /// <summary>
      /// Reads the status stored for the activity in TemporaryPreviousStatusActivity;
      /// GetPreviousStatusActivity falls back to Scheduled when no row exists.
      /// </summary>
      private const string PreviousStatusActivityStatement = @"
         select TAPP_STATUS as Status 
           from TemporaryPreviousStatusActivity 
          where TemporaryPreviousStatusActivity.TAPP_ID = @activityId";

      /// <summary>
      /// Lazy, so CheckFields is built only when a Validate overload first needs it and is then
      /// reused for later calls on this repository.
      /// </summary>
      private readonly System.Lazy<CheckFields> _checkFields;

      internal ValidationRepository()
      {
         _checkFields = new System.Lazy<CheckFields>(() => new CheckFields());
      }

      /// <summary>
      /// validateStatus is the requested target and actualStatus the status the activity has now;
      /// when they are equal, only the mandatory-field check runs. currentCoordinates may be null,
      /// in which case the position checks ask the coordinate provider. ignoreNoVisitPhotoReason
      /// changes how the cancellation branch counts available no-visit reasons.
      /// </summary>
      internal CustomerActivityValidation Validate(CustomerActivity activity, ActivityStatus validateStatus, ActivityStatus actualStatus, GeographicCoordinates currentCoordinates, bool ignoreNoVisitPhotoReason)
      {
         var result = new CustomerActivityValidation();

         // Runs independently of the status checks, so a missing mandatory field is reported
         // alongside any transition failures.
         if (!_checkFields.Value.AreMandatoryFieldsFilled(activity))
         {
            result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.MandatoryFieldHasNoValue));
         }

         if (validateStatus != actualStatus)
         {
            switch (validateStatus)
            {
               case ActivityStatus.Scheduled:
                  
                  // Because && binds tighter than ||, the previous-status lookup only matters when
                  // the activity is InProgress. Reverting from InProgress is allowed when the
                  // stored previous status was Scheduled, or when no row exists, since that
                  // defaults to Scheduled. Opened, Closed, Cancelled and Confirmed are always
                  // rejected.
                  if (actualStatus == ActivityStatus.InProgress && GetPreviousStatusActivity(activity.GetActivityInternalId()) != ActivityStatus.Scheduled ||
                     actualStatus == ActivityStatus.Opened ||
                     actualStatus == ActivityStatus.Closed ||
                     actualStatus == ActivityStatus.Cancelled ||
                     actualStatus == ActivityStatus.Confirmed)
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.WrongActivityStatusOperation));
                  }
                  // Even when the transition itself is allowed, reverting an InProgress activity
                  // is blocked once any related record references it; both errors can be reported
                  // together.
                  if (actualStatus == ActivityStatus.InProgress &&
                      IsAnyObjectOnActivity(activity))
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.CannotRevertActivityDueToAlreadyExistingRelatedObjects));
                  }
                  break;
               case ActivityStatus.Confirmed:
                  // Same rule as the Scheduled branch, but the stored previous status must be
                  // Confirmed. A missing row yields Scheduled, so an InProgress activity with no
                  // stored previous status cannot revert to Confirmed.
                  if (actualStatus == ActivityStatus.InProgress && GetPreviousStatusActivity(activity.GetActivityInternalId()) != ActivityStatus.Confirmed ||
                     actualStatus == ActivityStatus.Opened ||
                     actualStatus == ActivityStatus.Closed ||
                     actualStatus == ActivityStatus.Cancelled)
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.WrongActivityStatusOperation));
                  }
                  if (actualStatus == ActivityStatus.InProgress &&
                      IsAnyObjectOnActivity(activity))
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.CannotRevertActivityDueToAlreadyExistingRelatedObjects));
                  }
                  break;
               case ActivityStatus.InProgress:
                  // Starting is rejected from Closed or Cancelled. From other statuses the
                  // transition passes, but the checks below still apply.
                  if (actualStatus == ActivityStatus.Closed || actualStatus == ActivityStatus.Cancelled)
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.WrongActivityStatusOperation));
                  }
                  // Any InProgress customer activity of the same user blocks starting.
                  if (ExistsInProgressActivity(activity))
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.CannotStartActivityWhenOtherActivitiesAreInProgress));
                  }
                  // A null type fails at once; otherwise the type must be one the user may use for
                  // this customer.
                  if (activity.Type == null)
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.CannotStartActivityWithNoType));
                  }
                  else
                  {
                     // If the loaded list is empty, All returns true, so any type yields
                     // CannotStartActivityWithInvalidType; the same happens when the type's
                     // codelist id is absent from a non-empty list.
                     var availableTypes = CustomerActivity.GetAvailableTypesForUserAndCustomer(activity.User, activity.Customer);
                     availableTypes.LoadItems();

                     if (availableTypes.All(x => x.CodelistItemInternalId != activity.Type.CodelistItemInternalId))
                     {
                        result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error,
                           CustomerActivityValidationFailure.CannotStartActivityWithInvalidType));
                     }
                  }
                  // The customer's activity block is only checked when starting from Scheduled or
                  // Confirmed, so resuming from Opened skips it.
                  if (actualStatus == ActivityStatus.Scheduled ||
                      actualStatus == ActivityStatus.Confirmed)
                  {
                     if (activity.Customer.IsActivityBlocked)
                     {
                        result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.CannotStartActivityOnCustomerWithActivityBlock));
                     }
                  }
                  // The distance check only counts when no start reason is chosen and the type
                  // carries the on-location flag. IsStartActivityOutOfPosition is evaluated first,
                  // so coordinates may be fetched even when the later conditions fail.
                  if (IsStartActivityOutOfPosition(activity, currentCoordinates) && activity.OutOfPositionStartReason == null && activity.Type != null && activity.Type.Flags.IsSet(CustomerActivity.OnLocationFlag))
                  {
                     // CanStartWithWarning gives a warning and any other setting that reaches here
                     // gives an error; CanStart never reaches here because
                     // IsStartActivityOutOfPosition returns false for it.
                     ValidationResultType resultType = (activity.User.Configuration.StartActivityOutOfPosition == StartActivityOutOfPosition.CanStartWithWarning)
                          ? ValidationResultType.Warning
                          : ValidationResultType.Error;

                     result.AddFailedValidation(new CustomerActivityValidationResult(resultType, CustomerActivityValidationFailure.ActivityOutOfPosition));

                     // With a warning, a missing reason is still reported as an error if any start
                     // reasons are configured. With no configured reasons, the warning stands
                     // alone.
                     if (resultType == ValidationResultType.Warning && activity.OutOfPositionStartReason == null &&  ExistOutOfPositionStartReasons())
                     {
                        result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.NoOutOfPositionReasonSelected));
                     }
                  }
                  break;
               case ActivityStatus.Opened:
                  // Opening is rejected from Closed, Cancelled, Confirmed and Scheduled, so among
                  // the statuses used here only InProgress may move to Opened.
                  if (actualStatus == ActivityStatus.Closed || actualStatus == ActivityStatus.Cancelled || actualStatus == ActivityStatus.Confirmed || actualStatus == ActivityStatus.Scheduled)
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.WrongActivityStatusOperation));
                  }
                  break;
               case ActivityStatus.Closed:
                  // Among the statuses used here, only InProgress may move to Closed. The content
                  // checks below run whatever this check decides.
                  if (actualStatus == ActivityStatus.Cancelled || actualStatus == ActivityStatus.Confirmed || actualStatus == ActivityStatus.Opened || actualStatus == ActivityStatus.Scheduled)
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.WrongActivityStatusOperation));
                  }
                  if (ExistsNotFillMandatoryForms(activity))
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.MandatoryFormNotFilled));
                  }
                  if (ExistsNotFillMandatoryMonitorings(activity))
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.MandatoryMonitoringNotFilled));
                  }
                  if (ExistsNotFillMandatoryTasks(activity))
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.MandatoryTaskNotFilled));
                  }
                  // The setting decides whether unpaid receivables issued and due during the visit
                  // block closing (Error), only warn (Warning), or are not checked; the
                  // receivables query runs only for the first two.
                  var pref = activity.User.Configuration.ReceivablesDueTodayMustPaidOnVisit;
                  if (pref.Equals(ReceivablesDueTodayMustPaidOnVisitOption.Error)
                     || pref.Equals(ReceivablesDueTodayMustPaidOnVisitOption.Warning))
                  {
                     if (ExistReceivablesIssuedAndDueToday(activity))
                     {
                        switch (pref)
                        {
                           case ReceivablesDueTodayMustPaidOnVisitOption.Error:
                              result.AddFailedValidation(new CustomerActivityValidationResult(
                                 ValidationResultType.Error,
                                 CustomerActivityValidationFailure.ReceivablesIssuedAndDueTodayAreUnpaid));
                              break;
                           case ReceivablesDueTodayMustPaidOnVisitOption.Warning:
                              result.AddFailedValidation(new CustomerActivityValidationResult(
                                 ValidationResultType.Warning,
                                 CustomerActivityValidationFailure.ReceivablesIssuedAndDueTodayAreUnpaid));
                              break;
                        }
                     }
                  }

                  // A new Customer built from the internal id gives the GetSTData result for the
                  // user's DefaultSalesTeam, whose HasOrdersBlocked is read below.
                  var customer = new Customer(activity.Customer.CustomerInternalId);
                  var customerSTData = customer.GetSTData(activity.User.DefaultSalesTeam);

                  // Stays null when the user has no security role, which the check below treats
                  // the same as allowed order access.
                  ModulePermission modulePermisssion = null;
                  if (activity.User.SecurityRole != null)
                  {
                     var modulePermissionCollection = new ModulePermissionCollection(activity.User.SecurityRole);
                     modulePermissionCollection.LoadItems();
                     modulePermisssion = modulePermissionCollection.GetModulePermission(ModulePermissionId.Orders);
                  }

                  // The no-order-reason rule applies only when the user may access orders and the
                  // activity has no trip, or no closed activity for this customer on that trip
                  // already has an order. The customer's orders must also not be blocked and at
                  // least one no-order reason must exist. Then closing fails if there is neither a
                  // Created order nor a selected reason.
                  if (modulePermisssion == null || modulePermisssion.AccessLevel.Equals(ModulePermissionAccessLevel.Allow))
                  {
                     if (activity.Trip == null || (activity.Trip != null && !ExistCreatedOrderOnTrip(activity)))
                     {
                        if (!customerSTData.HasOrdersBlocked)
                        {
                           if (ExistsNoOrderReasons())
                           {
                              if (!IsNewOrderOnActivity(activity) && activity.NoOrderReason == null)
                              {
                                 result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.OrderNotFilledAndNoNoOrderReasonSelected));
                              }
                           }
                        }
                     }
                  }

                  // Mirrors the start-position check, using the end reason, the end configuration
                  // setting and ExistOutOfPositionEndReasons.
                  if (IsEndActivityOutOfPosition(activity, currentCoordinates) && activity.OutOfPositionEndReason == null && activity.Type != null && activity.Type.Flags.IsSet(CustomerActivity.OnLocationFlag))
                  {
                     ValidationResultType resultType = (activity.User.Configuration.EndActivityOutOfPosition == EndActivityOutOfPosition.CanEndWithWarning)
                        ? ValidationResultType.Warning
                        : ValidationResultType.Error;
                     result.AddFailedValidation(new CustomerActivityValidationResult(resultType, CustomerActivityValidationFailure.ActivityOutOfPosition));

                     if (resultType == ValidationResultType.Warning && activity.OutOfPositionEndReason == null && ExistOutOfPositionEndReasons())
                     {
                        result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.NoOutOfPositionReasonSelected));
                     }
                  }
                  break;
               case ActivityStatus.Cancelled:
                  // Cancelling is rejected from InProgress, Opened and Closed; only Scheduled and
                  // Confirmed reach the reason checks below.
                  if (actualStatus == ActivityStatus.InProgress || actualStatus == ActivityStatus.Opened || actualStatus == ActivityStatus.Closed)
                  {
                     result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.WrongActivityStatusOperation));
                  }

                  if (actualStatus == ActivityStatus.Confirmed || actualStatus == ActivityStatus.Scheduled)
                  {
                     if (activity.NoVisitReason == null)
                     {
                        // The codelist is loaded twice and Count is read after each load. allCount
                        // is therefore the unfiltered total, and allWithoutPhotoReasonCount is the
                        // total after keeping only reasons without a mandatory photo.
                        var allReasons = Activity.NoVisitReasonPossibleValues;
                        allReasons.LoadItems();
                        var allCount = allReasons.Count;

                        var filter = new NoVisitReasonCodelistItemCollectionFilterBuilder();
                        filter.FilterCodelistsWithoutMandatoryPhotoOnly();

                        allReasons.LoadItems(filter);
                        var allWithoutPhotoReasonCount = allReasons.Count;

                        // When photo reasons are ignored, a missing reason fails only if more than
                        // one photo-free reason exists. Otherwise it fails when there are several
                        // reasons overall, or exactly one that requires a photo. For example,
                        // allCount 1 with allWithoutPhotoReasonCount 1 passes with no reason,
                        // while 1 and 0 fails. With zero reasons nothing is reported.
                        if (ignoreNoVisitPhotoReason)
                        {
                           if (allWithoutPhotoReasonCount > 1)
                           {
                              result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.NoVisitReasonNotFilled));
                           }
                        }
                        else
                        {
                           if (allCount > 1)
                           {
                              result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.NoVisitReasonNotFilled));
                           }
                           else if (allCount == 1 && allWithoutPhotoReasonCount == 0)
                           {
                              result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.NoVisitReasonNotFilled));
                           }
                        }
                     }
                     else
                     {
                        // A chosen reason flagged as needing a photo on cancellation requires
                        // CancelReasonProof to be non-empty.
                        if (activity.NoVisitReason.Flags.IsSet(CustomerActivity.MandatoryPhotoOnCancelationFlag))
                        {
                           if (string.IsNullOrEmpty(activity.CancelReasonProof))
                           {
                              result.AddFailedValidation(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.NoVisitPhotoNotFilled));
                           }
                        }
                     }
                  }
                  break;
            }
         }
         return result;
      }

      /// <summary>
      /// Every check runs regardless of the others. Any difference between the requested and actual
      /// status is a failure, since no transition table applies here. Result is true only when no
      /// failure was recorded.
      /// </summary>
      internal NonCustomerActivityValidation Validate(NonCustomerActivity activity, ActivityStatus validateStatus, ActivityStatus actualStatus)
      {
         var result = new NonCustomerActivityValidation();

         // The description is checked only when the generic field check passes, so at most one
         // MandatoryFieldHasNoValue is added.
         if (!_checkFields.Value.AreMandatoryFieldsFilled(activity))
         {
            result.AddFailedValidation(NonCustomerActivityValidationFailure.MandatoryFieldHasNoValue);
         }
         else if (string.IsNullOrWhiteSpace(activity.Description))
         {
            result.AddFailedValidation(NonCustomerActivityValidationFailure.MandatoryFieldHasNoValue);
         }

         if (validateStatus != actualStatus)
         {
            result.AddFailedValidation(NonCustomerActivityValidationFailure.WrongActivityStatusOperation);
         }

         // AllAvailableTypes is static and shared across calls, so it is loaded once and then
         // reused.
         if (!NonCustomerActivity.AllAvailableTypes.IsLoaded)
         {
            NonCustomerActivity.AllAvailableTypes.LoadItems();
         }

         // A missing type is only an error when types exist, so with an empty list a null type
         // passes. Any non-null type then fails the membership test, because All over an empty
         // list is true.
         if (activity.Type == null && NonCustomerActivity.AllAvailableTypes.Count > 0)
         {
            result.AddFailedValidation(NonCustomerActivityValidationFailure.CannotStartActivityWithNoType);
         }
         else if (activity.Type != null && NonCustomerActivity.AllAvailableTypes.All(x => x.CodelistItemInternalId != activity.Type.CodelistItemInternalId))
         {
            result.AddFailedValidation(NonCustomerActivityValidationFailure.CannotStartActivityWithInvalidType);
         }

         result.Result = !result.FailedValidations.Any();
         return result;
      }

      /// <summary>
      /// Returns false when the customer has no position or no safety radius, so such customers
      /// never trigger the check. Otherwise null coordinates are replaced by the provider's
      /// reading, and if that is also null the activity counts as out of position. A distance equal
      /// to the radius counts as outside: a radius of 100 and a distance of 100 m give true.
      /// </summary>
      internal bool IsActivityOutOfPossition(CustomerActivity activity, GeographicCoordinates currentCoordinates)
      {
         bool result = false;
         var custPosition = activity.Customer.Position;
         var safetyRadiusInMeters = activity.Customer.SafetyRadiusInMeters;
         if (custPosition != null && safetyRadiusInMeters != null)
         {
            if (currentCoordinates == null)
            {
               currentCoordinates = GeographicCoordinatesContext.Current.GeographicCoordinatesProvider.GetCurrentCoordinates(GeographicCoordinatesProviderAccuracy.Default);
            }
            if (currentCoordinates == null)
            {
               result = true;
            }
            else
            {
               result = (GetDistanceInMeters(custPosition, currentCoordinates) >= safetyRadiusInMeters.Value);
            }
         }

         return result;
      }

      /// <summary>
      /// Returns Scheduled when no row exists; a null Status column is cast from 0 to
      /// ActivityStatus.
      /// </summary>
      internal ActivityStatus GetPreviousStatusActivity(int activityInternalId)
      {
         var result = ActivityStatus.Scheduled;
         using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(PreviousStatusActivityStatement, true, new DbIntParameter("@activityId", activityInternalId)))
         {
            if (row != null)
            {
               result = (ActivityStatus)(row.GetIntValue("Status") ?? 0);
            }
         }
         return result;
      }

      /// <summary>
      /// The CanStart setting skips the distance check entirely; every other setting runs it.
      /// </summary>
      private bool IsStartActivityOutOfPosition(CustomerActivity activity, GeographicCoordinates currentCoordinates)
      {
         bool result = false;

         if (activity.User.Configuration.StartActivityOutOfPosition != StartActivityOutOfPosition.CanStart)
         {
            result = IsActivityOutOfPossition(activity, currentCoordinates);
         }
         return result;
      }

      /// <summary>
      /// The CanEnd setting skips the distance check entirely; every other setting runs it.
      /// </summary>
      private bool IsEndActivityOutOfPosition(CustomerActivity activity, GeographicCoordinates currentCoordinates)
      {
         bool result = false;

         if (activity.User.Configuration.EndActivityOutOfPosition != EndActivityOutOfPosition.CanEnd)
         {
            result = IsActivityOutOfPossition(activity, currentCoordinates);
         }
         return result;
      }

      /// <summary>
      /// The user is the User of a customer activity, or OrganizedBy otherwise; the explicit cast
      /// throws if RelatedEntity does not match the runtime type. The collection is built with
      /// InProgress as its status list and filtered to that user's customer activities, so any
      /// match returns true.
      /// </summary>
      private bool ExistsInProgressActivity(Activity activity)
      {
         var user = activity.RelatedEntity == RelatedEntity.Customer ? ((CustomerActivity)activity).User : ((NonCustomerActivity)activity).OrganizedBy;

         var otherActivitiesByStatus = new ActivityCollection(user, null, new List<ActivityStatus> { ActivityStatus.InProgress });

         var filter = new ActivityCollectionFilterBuilder();
         filter.FilterActivitiesForUser(user);
         filter.FilterCustomerActivites();

         otherActivitiesByStatus.LoadItems(filter);

         return otherActivitiesByStatus.Count > 0;
      }

      /// <summary>
      /// True when the ActivityNoOrderReason codelist has at least one item; the variable named
      /// filter holds the loaded items.
      /// </summary>
      private bool ExistsNoOrderReasons()
      {
         var filter = new CodelistItemCollection(CodelistItemId.ActivityNoOrderReason);
         filter.LoadItems();

         return filter.Count > 0;
      }

      /// <summary>
      /// Keeps mandatory, enabled form definitions not yet answered on this activity; any remaining
      /// one blocks closing.
      /// </summary>
      private bool ExistsNotFillMandatoryForms(CustomerActivity activity)
      {
         var filter = new FormDefinitionCollectionFilterBuilder();
         filter.FilterOnlyMandatoryForms();
         filter.FilterOnlyEnabledForms();
         filter.FilterFormsNotAnsweredOnActivity(activity);

         var formDefinitions = new FormDefinitionCollection(activity.Customer, activity, true);
         formDefinitions.LoadItems(filter);

         return formDefinitions.Count > 0;
      }

      /// <summary>
      /// A task counts when it is mandatory, enabled, neither completed nor rejected, passes
      /// FilterOnlyValidTasks with null, and has an editable task log.
      /// </summary>
      private bool ExistsNotFillMandatoryTasks(CustomerActivity activity)
      {
         var filter = new TaskCollectionFilterBuilder();
         filter.FilterOnlyMandatoryTasks();
         filter.FilterOnlyEnabledTasks();
         filter.FilterOnlyNotCompletedTasks();
         filter.FilterOnlyNotRejectedTasks();
         filter.FilterOnlyValidTasks(null);
         filter.FilterOnlyWithEditableTaskLog();

         var taskDefinitions = new TaskCollection(activity.User, activity.Customer, activity, true);
         taskDefinitions.LoadItems(filter);

         return taskDefinitions.Count > 0;
      }

      /// <summary>
      /// Same pattern for monitorings: mandatory, enabled and not yet answered on this activity.
      /// </summary>
      private bool ExistsNotFillMandatoryMonitorings(CustomerActivity activity)
      {
         var monitoringDefinitions = new MonitoringDefinitionCollection(activity, false, true);

         var filter = new MonitoringDefinitionCollectionFilterBuilder();
         filter.FilterOnlyMandatoryMonintorings();
         filter.FilterOnlyEnabledMonitorings();
         filter.FilterMonintoringsNotAnsweredOnActivity(activity);

         monitoringDefinitions.LoadItems(filter);

         return monitoringDefinitions.Count > 0;
      }

      /// <summary>
      /// A non-null row means the union query found at least one related record; the row is
      /// disposed as soon as that is known.
      /// </summary>
      internal bool IsAnyObjectOnActivity(Activity activity)
      {
         using (var answer = DatabaseContext.Current.Database.ExecuteQueryTopOne(IsAnyObjectOnActivityStatement, true, new DbIntParameter("@activityId", activity.ActivityInternalId)))
         {
            return answer != null;
         }
      }

      /// <summary>
      /// Only orders created on this activity with status Created count; orders in any other status
      /// are ignored.
      /// </summary>
      private bool IsNewOrderOnActivity(CustomerActivity activity)
      {
         var orders = new FinalOrderCollection(activity.Customer);

         var filterBuilder = new FinalOrderCollectionFilterBuilder();
         filterBuilder.FilterFinalOrdersCreatedOnActivity(activity);

         orders.LoadItems(filterBuilder);

         return orders.Count(x => x.Status == OrderStatus.Created) > 0;
      }

      /// <summary>
      /// Searches Closed activities of the same user on the same trip and for the same customer. It
      /// stops at the first one with any order created on it, whatever that order's status.
      /// </summary>
      private bool ExistCreatedOrderOnTrip(CustomerActivity customerActivity)
      {
         var result = false;

         var activities = new ActivityCollection(customerActivity.User);

         var activityFilter = new ActivityCollectionFilterBuilder();
         activityFilter.FilterActivitiesWhereTripIs(customerActivity.Trip);
         activityFilter.FilterActivitiesWithStatuses(ActivityStatus.Closed);
         activityFilter.FilterActivitesForCustomer(customerActivity.Customer);

         activities.LoadItems(activityFilter);

         foreach (CustomerActivity activity in activities)
         {
            var orders = new FinalOrderCollection(activity.Customer);

            var orderFilter = new FinalOrderCollectionFilterBuilder();
            orderFilter.FilterFinalOrdersCreatedOnActivity(activity);

            orders.LoadItems(orderFilter);

            if (orders.Any())
            {
               result = true;
               break;
            }
         }

         return result;
      }

      /// <summary>
      /// Keeps this customer's receivable open items whose issue and due values both fall between
      /// the activity start and the current time, and are equal to each other. The current time is
      /// also used as the start when Start is null.
      /// </summary>
      private bool ExistReceivablesIssuedAndDueToday(CustomerActivity customerActivity)
      {
         var items = customerActivity.Customer.GetOpenItems(customerActivity.User);

         var filter = new OpenItemCollectionFilterBuilder();
         filter.FilterOpenItemsForCustomer(customerActivity.Customer);
         // CurrentDateTime.Instance.Get() is called separately for each bound, so the two
         // current-time values can differ slightly.
         filter.FilterOpenItemWithinIssued(customerActivity.Start ?? CurrentDateTime.Instance.Get(), CurrentDateTime.Instance.Get());
         filter.FilterOpenItemWithinDue(customerActivity.Start ?? CurrentDateTime.Instance.Get(), CurrentDateTime.Instance.Get());
         filter.FilterOpenItemWithinIssuedEqualDue();
         filter.FilterOpenItemsWhereOpenItemIs(OpenItemType.Receivable);

         return items.LoadItems(filter).Any();
      }

      /// <summary>
      /// Spherical law of cosines: converts degrees to radians, gets the central angle via Acos and
      /// converts it back to degrees. It then multiplies by 60 nautical miles per degree, 1.1515
      /// statute miles per nautical mile and 1.609344 km per mile, and truncates the metres to int.
      /// Example: one degree of latitude gives 60 × 1.1515 = 69.09 miles, then 111.19 km, then
      /// 111189 m.
      /// </summary>
      private int GetDistanceInMeters(GeographicCoordinates activityCustomerPosition, GeographicCoordinates currentCoordinates)
      {
         var lat1d = ((Math.PI * activityCustomerPosition.Latitude / 180.0));
         var lat2d = ((Math.PI * currentCoordinates.Latitude / 180.0));
         var theta = (activityCustomerPosition.Longitude - currentCoordinates.Longitude);
         var thetarad = ((Math.PI * theta / 180));
         var dist = Math.Sin(lat1d) * Math.Sin(lat2d) + Math.Cos(lat1d) * Math.Cos(lat2d) * Math.Cos(thetarad);
         dist = Math.Acos(dist);
         dist = dist * 180 / Math.PI;
         dist = dist * 60 * 1.1515;
         var km = dist * 1.609344;
         var meters = km * 1000;
         return (int)meters;
      }

      /// <summary>
      /// True when at least one out-of-position start reason is configured; the static collection
      /// is reloaded on every call.
      /// </summary>
      private bool ExistOutOfPositionStartReasons()
      {
         var filter = CustomerActivity.OutOfPositionStartReasonPossibleValues;
         filter.LoadItems();

         return filter.Any();
      }

      /// <summary>
      /// True when at least one out-of-position end reason is configured; the static collection is
      /// reloaded on every call.
      /// </summary>
      private bool ExistOutOfPositionEndReasons()
      {
         var filter = CustomerActivity.OutOfPositionEndReasonPossibleValues;
         filter.LoadItems();

         return filter.Any();
      }
   }
}
