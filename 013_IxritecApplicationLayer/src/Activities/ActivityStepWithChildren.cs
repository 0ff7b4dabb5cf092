using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Represent activity step with command that has child steps.
    /// </summary>
    /// <remarks>
    /// Direct child steps are of <see cref="ActivityStepRelatedToObject"/> type
    /// and they are related to some object from domain model layer.
    /// Indirectly nested activity steps with command can be of mix types.
    /// </remarks>
    public abstract class ActivityStepWithChildren : ActivityStep, ICollapsableActivityStepItem
    {
        /// <summary>
        /// Per-step key from the step's internal id, computed once here so the collapse state stays
        /// under the same key for this instance's lifetime.
        /// </summary>
        private readonly string _key;

        private readonly BusinessLayer.Activities.ActivityStepWithCommand _activityStepWithCommand;

        protected ActivityStepWithChildren(BusinessLayer.Activities.ActivityStepWithCommand activityStepWithCommand, CustomerActivity customerActivity)
            : base(activityStepWithCommand)
        {
            CustomerActivity = customerActivity;
            _activityStepWithCommand = activityStepWithCommand;
            _key = ActivityStepStateSettings.Instance.FormatStepKey(_activityStepWithCommand.ActivityStepInternalId);
        }

        #region Properties

        internal BusinessLayer.Activities.ActivityStepWithCommand BlActivityStepWithCommand => _activityStepWithCommand;

        /// <summary>
        /// Gets a list of all direct child activity steps. <seealso cref="IsDeployed"/>
        /// </summary>
        public List<ActivityStepRelatedToObject> ChildrenActivitySteps { get; internal set; }

        /// <summary>
        /// Gets a list of all deployed direct child activity steps.
        /// </summary>
        public List<ActivityStepRelatedToObject> DeployedChildrenActivitySteps { get; internal set; }

        /// <summary>
        /// Gets a list of all direct recommendation child activity steps.
        /// </summary>
        public List<ActivityStepRelatedToRecommendation> RecommendationActivitySteps { get; internal set; }

        /// <summary>
        /// Gets a <see cref="bool"/> indicating whether this activity step with command has one or more child 
        /// activity steps. <seealso cref="ActivityStepWithCommand.ChildrenActivitySteps"/>
        /// </summary>
        public bool IsDeployed
        {
            get
            {
                // Shown when any child is deployed, or when at least one recommendation is high
                // priority; low-priority recommendations alone leave the step hidden. Both lists
                // must be set before this is read, or it throws.
                return DeployedChildrenActivitySteps.Any() || (RecommendationActivitySteps.Any(x => x.Recommendation.IsHighPriority));
            }
        }

        string ICollapsableActivityStepItem.Key => _key;

        public bool IsCollapsed
        {
            get => GetIsCollapsed();

            // The stored state is passed along with the business-layer default, so the settings
            // can tell a user choice from the default.
            set => ActivityStepStateSettings.Instance.SaveActivityStepRelatedObjectState(CustomerActivity, this, _activityStepWithCommand.IsCollapsed, value);
        }

        /// <summary>
        /// A saved per-activity state wins over the business-layer default; with no saved state the
        /// default is returned unchanged.
        /// </summary>
        private bool GetIsCollapsed()
        {
            var isCollapsed = _activityStepWithCommand.IsCollapsed;
            var relatedObjectState = ActivityStepStateSettings.Instance.GetActivityStepRelatedObjectState(CustomerActivity, this);
            if (relatedObjectState != null)
            {
                // Item2 of the saved state holds the collapsed flag.
                isCollapsed = relatedObjectState.Item2;
            }
            return isCollapsed;
        }

        public override Task<bool> CanMarkAsTodoAsync()
        {
            return Task.FromResult(false);
        }

        protected CustomerActivity CustomerActivity { get; }

        protected override bool IsMarkedAsTodo => false;

        #endregion Properties

        #region Methods
        
        /// <summary>
        /// Callers must check CanMarkAsTodoAsync first, since calling this always throws.
        /// </summary>
        public override Task MarkAsTodoAsync()
        {
            throw new InvalidOperationException("Only activity steps related to object can be marked as Todo.");
        }

        #endregion Methods
    }
}
