/*
 * Presents one contact's attendance at a customer activity. IsPresent and the decimal, integer and
 * text fields read and write straight through to the wrapped business-layer record, so edits land
 * there with no separate copy. Create is the only way to build one: it wraps the record's activity
 * and customer contact in application-layer objects and copies the three static field labels from
 * the business-layer type. Create is marked as requiring scheduler invocation, and the presenter
 * calls it inside CustomTaskScheduler.Schedule.
 */
using System.ComponentModel.DataAnnotations;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityAttendingContact
	{
		private ActivityAttendingContact(BusinessLayer.Activities.ActivityAttendingContact activityAttendingContact)
		{
			BlActivityAttendingContact = activityAttendingContact;
		}

		public CustomerActivity Activity { get; private set; }

		public ApplicationLayer.Customers.CustomerContact CustomerContact { get; private set; }
		public string DecimalFieldLabel { get; private set; }
		public string IntegerFieldLabel { get; private set; }
		public string TextFieldLabel { get; private set; }

		/// <summary>
		/// The 14-digit and 4-decimal-place limits are only declared as attributes; the setter
		/// itself passes any value through.
		/// </summary>
		[MaxCountOfDigits(14)]
		[MaxCountOfDecimalPlaces(4)]
		public decimal? DecimalField
		{
			get => BlActivityAttendingContact.DecimalField;
			set => BlActivityAttendingContact.DecimalField = value;
		}

		[StringLength(128)]
		public string? TextField
		{
			get => BlActivityAttendingContact.TextField;
			set => BlActivityAttendingContact.TextField = value;
		}

		public bool IsPresent
		{
			get => BlActivityAttendingContact.IsPresent;
			set => BlActivityAttendingContact.IsPresent = value;
		}

		public int? IntegerField
		{
			get => BlActivityAttendingContact.IntegerField;
			set => BlActivityAttendingContact.IntegerField = value;
		}

		internal BusinessLayer.Activities.ActivityAttendingContact BlActivityAttendingContact { get; }

		[SchedulerInvocationRequired]
		internal static ActivityAttendingContact Create(BusinessLayer.Activities.ActivityAttendingContact activityAttendingContact)
		{
			// The wrapped activity and contact are built with null for their remaining constructor
			// arguments.
			return new ActivityAttendingContact(activityAttendingContact)
			{
				Activity = new CustomerActivity(activityAttendingContact.Activity, null, null, null),
				CustomerContact = new ApplicationLayer.Customers.CustomerContact(activityAttendingContact.CustomerContact, null),
				TextFieldLabel = BusinessLayer.Activities.ActivityAttendingContact.TextFieldLabel,
				IntegerFieldLabel = BusinessLayer.Activities.ActivityAttendingContact.IntegerFieldLabel,
				DecimalFieldLabel = BusinessLayer.Activities.ActivityAttendingContact.DecimalFieldLabel
			};
		}
	}
}
