/*
 * Activity contract for activities with no customer, adding attendees, location and organizer.
 * Unlike ICustomerActivity, Save takes no coordinates and Validate returns the concrete
 * NonCustomerActivityValidation type.
 */
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    internal interface INonCustomerActivity : IActivity
    {
        #region Public members

        [SchedulerInvocationRequired]IUserCollection Attendees { get; }

        string Location { get; }

        IUser OrganizedBy { get; }

        #endregion

        #region Public methods

        BusinessLayer.Activities.NonCustomerActivity Copy();

        void Save(User user);

        NonCustomerActivityValidation Validate(BusinessLayer.Activities.ActivityStatus validateStatus);

        #endregion
    }
}
