/*
 * Activity contract bound to a customer. On top of IActivity it adds the customer, user, activity
 * step groups, no-order, out-of-position and cancel-proof values, attending contacts, copying,
 * saving and validation.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Payments;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Activities.ExternalActivitySupport
{
    internal interface ICustomerActivity : IActivity
    {
        #region Public members

        ActivityStepGroupCollection ActivityStepGroups { get; }

        bool HasLockedSequenceOfActivitySteps { get; }

        Customer Customer { get; }

        User User { get; }

        CodelistItem NoOrderReason { get; set; }

        CodelistItem OutOfPositionStartReason { get; set; }

        CodelistItem OutOfPositionEndReason { get; set; }

        string CancelReasonProof { get; set; }

        #endregion

        #region Public methods

        BusinessLayer.Activities.CustomerActivity Copy();

        ActivityAttendingContactCollection GetAttendingContacts(User user);

        /// <summary>
        /// Coordinates are optional and default to null.
        /// </summary>
        void Save(User user, Infrastructure.GeographicCoordinates currentCoordinates = null);

        /// <summary>
        /// Takes the status to validate for as a parameter, plus optional coordinates that default
        /// to null.
        /// </summary>
        ICustomerActivityValidation Validate(
            BusinessLayer.Activities.ActivityStatus validateStatus, Infrastructure.GeographicCoordinates currentCoordinates = null);

        #endregion
    }
}
