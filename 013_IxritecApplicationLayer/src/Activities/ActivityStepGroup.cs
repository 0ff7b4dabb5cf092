/*
 * Presents a business-layer step group as one entry in an activity step list. It holds the group's
 * bound steps with children and stores whether the group is collapsed in the step-state settings,
 * keyed by the group's internal id. InitializeLocksAsync links the group's own steps into a chain
 * when the business group has a locked sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityStepGroup : ActivityStepListItem, IActivityStepGroup, ICollapsableActivityStepItem
	{
		private readonly BusinessLayer.Activities.ActivityStepGroup _blActivityStepGroup;
		private readonly CustomerActivity _customerActivity;
		private readonly string _key;

		internal ActivityStepGroup(
			BusinessLayer.Activities.ActivityStepGroup blActivityStepGroup,
			List<ActivityStepWithChildren> activitySteps, CustomerActivity activity)
		{
			_blActivityStepGroup = blActivityStepGroup;
			// The key is formatted once from the internal id and is read by the state settings
			// through ICollapsableActivityStepItem.
			_key = ActivityStepStateSettings.Instance.FormatGroupKey(_blActivityStepGroup.ActivityStepGroupInternalId);
			_customerActivity = activity;
			ActivitySteps = new CollectionPresenter<IActivityStep>(activitySteps, activitySteps.Count);
		}

		public CollectionPresenter<IActivityStep> ActivitySteps { get; }

		public string Label => _blActivityStepGroup.Label;

		public override ActivityStepListItemType ListItemType => ActivityStepListItemType.Group;

		/// <summary>
		/// Always false; callers check this to tell this type apart from suggestion groups before
		/// they cast.
		/// </summary>
		public bool IsSuggestion => false;

		string ICollapsableActivityStepItem.Key => _key;

		/// <summary>
		/// The value is not stored here: each read and write goes to the state settings for this
		/// activity and group.
		/// </summary>
		public bool IsCollapsed
		{
			get
			{
				return ActivityStepStateSettings.Instance.GetActivityStepGroupState(_customerActivity, this);
			}

			set
			{
				ActivityStepStateSettings.Instance.SaveActivityStepGroupState(_customerActivity, this, value);
			}
		}

		/// <summary>
		/// Order is each step, then its deployed children, then its other children; this order
		/// decides which step locks which.
		/// </summary>
		internal List<ActivityStep> GetAllActivityStepsAndChildren()
		{
			var allActivityStepsAndChildren = new List<ActivityStep>();
			foreach (ActivityStepWithChildren activityStep in ActivitySteps)
			{
				allActivityStepsAndChildren.Add(activityStep);
				if (activityStep.DeployedChildrenActivitySteps != null)
				{
					allActivityStepsAndChildren.AddRange(activityStep.DeployedChildrenActivitySteps);
				}
				if (activityStep.ChildrenActivitySteps != null)
				{
					allActivityStepsAndChildren.AddRange(activityStep.ChildrenActivitySteps);
				}
			}

			return allActivityStepsAndChildren;
		}

		/// <summary>
		/// Uses the same chaining as the presenter's all-locked case, but limited to this group; if
		/// the group is not locked, nothing changes.
		/// </summary>
		internal async Task InitializeLocksAsync()
		{
			if (_blActivityStepGroup.HasLockedSequence)
			{
				var activitySteps = GetAllActivityStepsAndChildren();
				var activityRepository = new ActivityRepository();
				for (var i = 0; i < activitySteps.Count; ++i)
				{
					var currentStep = activitySteps[i];
					currentStep.HasLockedSequence = true;
					if (i > 0)
					{
						var lockingStep = await activityRepository.GetFirstEnabledLockingStepAsync(activitySteps, i - 1);
						currentStep.LockingStep = lockingStep;
					}
				}
			}
		}
	}
}
