/*
 * Checks a requested status change on a customer activity that came from the calendar planning
 * service and collects every failure found, so Result is true only when the list is empty. All
 * checking runs once in the constructor against the activity's OriginalStatus, so later changes to
 * the activity don't alter the outcome.
 */
using System.Collections.Generic;
using System.Linq;

using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService {
	using ActivityStatus = Ixritec.BusinessLayer.Activities.ActivityStatus;
	internal class CustomerActivityFromServiceValidation : ExternalActivitySupport.ICustomerActivityValidation {
		#region Properties

		public bool Result => (!FailedValidations.Any());

		public IEnumerable<CustomerActivityValidationResult> FailedValidations {
			get;
		}

		#endregion Properties

		#region Constructors

		public CustomerActivityFromServiceValidation(ExternalActivitySupport.IActivity activity, ActivityStatus status, bool shouldCheckNoVisitReason) {
			List<CustomerActivityValidationResult> failedValidationResults = new List<CustomerActivityValidationResult>();

			// The cast throws InvalidCastException for any other IActivity implementation, so only
			// service-backed customer activities may be passed in.
			CustomerActivityFromService customerActivityFromService = (CustomerActivityFromService)activity;

			// Moving a Scheduled activity to InProgress skips every check.
			if (status != ActivityStatus.InProgress || customerActivityFromService.OriginalStatus != BusinessLayer.Activities.ActivityStatus.Scheduled) {
				// Cancelling a Scheduled or InProgress activity only needs a no-visit reason, and
				// only when the caller asks for that check.
				if (status == BusinessLayer.Activities.ActivityStatus.Cancelled && (customerActivityFromService.OriginalStatus == ActivityStatus.InProgress || customerActivityFromService.OriginalStatus == BusinessLayer.Activities.ActivityStatus.Scheduled)) {
					if (shouldCheckNoVisitReason && activity.NoVisitReason == null) {
						failedValidationResults.Add(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.NoVisitReasonNotFilled));
					}
				} else if (status != customerActivityFromService.OriginalStatus && activity.ActivityInternalId.HasValue) {
					// Any other status change on an activity that has an internal id is rejected.
					// For example, Scheduled to Cancelled is handled above, but Cancelled to
					// Scheduled ends here. An activity with no internal id may take any status.
					failedValidationResults.Add(new CustomerActivityValidationResult(ValidationResultType.Error, CustomerActivityValidationFailure.WrongActivityStatusOperation));
				}
			}

			FailedValidations = failedValidationResults;
		}

		#endregion Constructors
	}
}
