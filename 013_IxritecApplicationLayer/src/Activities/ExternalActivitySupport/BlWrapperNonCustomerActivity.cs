/*
 * Extends the activity wrapper for business-layer non-customer activities, converting attending
 * and organizing users into application-layer user wrappers on each read. Copy, Save and Validate
 * forward to the wrapped activity and return business-layer types unchanged.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    using ActivityStatus = Ixritec.BusinessLayer.Activities.ActivityStatus;
    using NonCustomerActivity = Ixritec.BusinessLayer.Activities.NonCustomerActivity;
    internal class BlWrapperNonCustomerActivity : BlWrapperActivity, INonCustomerActivity, IActivity
    {
        private readonly Ixritec.BusinessLayer.Activities.NonCustomerActivity _nonCustomerActivity;
        /// <summary>
        /// Created once in the constructor and returned by Source, which hides the base class's own
        /// Source instance.
        /// </summary>
        private readonly ActivityDatabaseSource _source;

        public BlWrapperNonCustomerActivity(Ixritec.BusinessLayer.Activities.NonCustomerActivity nonCustomerActivity)
            : base(nonCustomerActivity)
        {
            _nonCustomerActivity = nonCustomerActivity;
            _source = new ActivityDatabaseSource();
        }

        public IUserCollection Attendees
        {
            get
            {
                // Calls GetAttendingUsers twice per read and builds a new collection wrapper each
                // time. The result is null when the business layer returns no users.
                IUserCollection attendees = null;

                if (this._nonCustomerActivity.GetAttendingUsers() != null)
                {
                    attendees = new BlWrapperUserCollection(this._nonCustomerActivity.GetAttendingUsers());
                }

                return attendees;
            }
        }

        public string Location
        {
            get
            {
                // Always null; the wrapped activity is not consulted.
                return null;
            }
        }

        public IUser OrganizedBy
        {
            get
            {
                IUser organizedBy = null;

                // Null when no organizer is set, otherwise a fresh wrapper on every read.
                if (this._nonCustomerActivity.OrganizedBy != null)
                {
                    organizedBy = new BlWrapperUser(this._nonCustomerActivity.OrganizedBy);
                }

                return organizedBy;
            }
        }

        public IActivitySource Source
        {
            get
            {
                return _source;
            }
        }

        public NonCustomerActivity Copy()
        {
            return _nonCustomerActivity.Copy();
        }

        public void Save(User user)
        {
            _nonCustomerActivity.Save(user);
        }

        public NonCustomerActivityValidation Validate(ActivityStatus validateStatus)
        {
            return _nonCustomerActivity.Validate(validateStatus);
        }
    }
}
