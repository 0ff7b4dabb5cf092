/*
 * Extends the activity wrapper with customer-specific data for business-layer customer activities,
 * forwarding properties, Copy, attendee lookup and Save to the wrapped object. Save and Validate
 * take application-layer coordinates and pass on their business-layer form. Validate wraps a
 * non-null business-layer result for the application layer, while Copy still returns a
 * business-layer activity.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.ApplicationLayer.Core.Attributes;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    using ActivityStatus = Ixritec.BusinessLayer.Activities.ActivityStatus;
    using CustomerActivity = Ixritec.BusinessLayer.Activities.CustomerActivity;
    internal class BlWrapperCustomerActivity : BlWrapperActivity, ICustomerActivity, IActivity
    {
        /// <summary>
        /// Holds the same object the base constructor received, typed as a customer activity so
        /// customer-only members can be reached without casts.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Activities.CustomerActivity _customerActivity;

        public BlWrapperCustomerActivity(Ixritec.BusinessLayer.Activities.CustomerActivity customerActivity)
            : base(customerActivity)
        {
            _customerActivity = customerActivity;
            this.Source = new ActivityDatabaseSource();
        }

        public ActivityStepGroupCollection ActivityStepGroups
        {
            get
            {
                return _customerActivity.ActivityStepGroups;
            }
        }

        public bool HasLockedSequenceOfActivitySteps
        {
            get
            {
                return _customerActivity.HasLockedSequenceOfActivitySteps;
            }
        }

        public Customer Customer
        {
            get
            {
                return _customerActivity.Customer;
            }
        }

        /// <summary>
        /// Hides the base Source. Code typed as BlWrapperActivity sees the instance the base
        /// constructor created, while code typed as this class sees the one set in this
        /// constructor.
        /// </summary>
        public IActivitySource Source { get; }

        public Ixritec.BusinessLayer.Users.User User
        {
            get
            {
                return _customerActivity.User;
            }
        }

        public CodelistItem NoOrderReason { get => this._customerActivity.NoOrderReason; set => this._customerActivity.NoOrderReason = value; }
        public CodelistItem OutOfPositionStartReason { get => this._customerActivity.OutOfPositionStartReason; set => this._customerActivity.OutOfPositionStartReason = value; }
        public CodelistItem OutOfPositionEndReason { get => this._customerActivity.OutOfPositionEndReason; set => this._customerActivity.OutOfPositionEndReason = value; }
        public string CancelReasonProof { get => this._customerActivity.CancelReasonProof; set => this._customerActivity.CancelReasonProof = value; }

        /// <summary>
        /// Returns the business-layer copy itself, not a new wrapper.
        /// </summary>
        public CustomerActivity Copy()
        {
            return _customerActivity.Copy();
        }

        public Ixritec.BusinessLayer.Activities.ActivityAttendingContactCollection GetAttendingContacts(User user)
        {
            return _customerActivity.GetAttendingContacts(user);
        }

        public void Save(User user, Ixritec.ApplicationLayer.Infrastructure.GeographicCoordinates currentCoordinates = null)
        {
            // A null coordinates argument is passed on as null through the null-conditional
            // access.
            _customerActivity.Save(user, currentCoordinates?.GeographicCoordinatesBl);
        }

        /// <summary>
        /// Always passes false as the third business-layer argument. Returns null when the business
        /// layer returns no validation, otherwise a new wrapper around it.
        /// </summary>
        [SchedulerInvocationRequired]
        public ICustomerActivityValidation Validate(ActivityStatus validateStatus, Ixritec.ApplicationLayer.Infrastructure.GeographicCoordinates currentCoordinates = null)
        {
            var validation = _customerActivity.Validate(validateStatus, currentCoordinates?.GeographicCoordinatesBl, false);

            ICustomerActivityValidation toReturn = null;

            if (validation != null)
            {
                toReturn = new BlWrapperCustomerActivityValidation(validation);
            }

            return toReturn;
        }
    }
}
