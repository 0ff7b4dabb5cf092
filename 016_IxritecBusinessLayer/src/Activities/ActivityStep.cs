using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Activities
{
    /// <summary>
    /// A step counts as completed exactly when a fulfillment identifier is present. Status is
    /// derived from it and has no separate storage.
    /// </summary>
    public abstract class ActivityStep
    {
        /// <summary>
        /// Gets whether the activity step is completed or not
        /// </summary>
        public ActivityStepStatus Status => ActivityStepFulfillmentInternalId == null
            ? ActivityStepStatus.NotCompleted
            : ActivityStepStatus.Completed;

        /// <summary>
        /// Gets the description of the activity step
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets the sequence number of the step in the activity step path
        /// </summary>
        public int SequenceNumber { get; internal set; }

        /// <summary>
        /// Gets whether the step is highlighted or not
        /// </summary>
        public bool Highlighted { get; internal set; }

        /// <summary>
        /// Specifies whether the cost center is read-only or not.
        /// </summary>
        public bool IsReadOnly { get; internal set; }

        /// <summary>
        /// Gets the cost center for the step
        /// </summary>
        public abstract CodelistItem CostCenter { get; }

        /// <summary>
        /// Gets the internal identifier of the activity step fulfillment
        /// </summary>
        internal int? ActivityStepFulfillmentInternalId { get; set; }

        /// <summary>
        /// Marks the status of the step as in use
        /// </summary>
        public virtual void MarkAsInUse()
        {
        }

        /// <summary>
        /// Changes a completed activity step status to not completed.
        /// </summary>
        public abstract void MarkAsNotCompleted();

        /// <summary>
        /// Subclasses record completion for the given user. Status switches to Completed only once
        /// ActivityStepFulfillmentInternalId is set.
        /// </summary>
        public abstract void MarkAsCompleted(User user);
    }
}
