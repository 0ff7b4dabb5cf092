/*
 * Presents the ordered list of activity steps and step groups of a customer activity and keeps a
 * running count of completed steps. CreateAsync builds the presenter, then counts every step and
 * child, subscribes to each one's StatusChanged and sets up locked sequences; the counts and locks
 * are valid only after that. Each status change recounts completed steps across the whole list and
 * raises CompletedActivityStepCountChanged through the UI context. Dispose removes these
 * subscriptions, disposes steps with children and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityStepCollectionPresenter : CollectionPresenter<ActivityStepListItem>, IDisposable
	{
		/// <summary>
		/// This is the same list instance passed to the base presenter, kept so that Dispose can
		/// empty it; the caller's list is cleared as well.
		/// </summary>
		private readonly List<ActivityStepListItem> _activityStepListItems;

		private ActivityStepCollectionPresenter(List<ActivityStepListItem> activityStepListItems)
			: base(activityStepListItems)
		{
			_activityStepListItems = activityStepListItems;
			ActivityStepsAndChildrenCount = 0;
		}

		public event EventHandler CompletedActivityStepCountChanged;

		/// <summary>
		/// Sum of the top-level steps, their deployed and other children, and suggested steps,
		/// added up by InitializeAsync from zero. Example: one step with two deployed children and
		/// one other child, plus a suggestion group of three, gives 4 + 3 = 7.
		/// </summary>
		public int ActivityStepsAndChildrenCount { get; set; }

		/// <summary>
		/// Recomputed from scratch on each status change rather than adjusted by one.
		/// </summary>
		public int CompletedActivityStepCount { get; private set; }

		/// <summary>
		/// Searches the steps presenter of the session's current customer activity, not this
		/// instance's items, and stops at the first top-level step or group member that matches.
		/// Returns null when nothing matches or when the identification is null or empty.
		/// </summary>
		public async Task<ActivityStep> GetActivityStepAsync(string activityStepIdentification)
		{
			ActivityStep searchedActivityStep = null;

			var allActivitySteps = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetActivityStepsPresenterAsync();

			foreach (var activityStepListItem in allActivitySteps)
			{
				if (searchedActivityStep != null)
				{
					break;
				}
				if (activityStepListItem.ListItemType == ActivityStepListItemType.Item)
				{
					var activityStep = (ActivityStep)activityStepListItem;
					searchedActivityStep = GetActivityStepWithIndentification(activityStep, activityStepIdentification);
					if (searchedActivityStep != null)
					{
						break;
					}
				}
				else if (activityStepListItem.ListItemType == ActivityStepListItemType.Group)
				{
					var activityStepGroup = (ActivityStepGroup)activityStepListItem;
					foreach (var activityStepItem in activityStepGroup.ActivitySteps)
					{
						if (activityStepItem is ActivityStep activityStep)
						{
							searchedActivityStep = GetActivityStepWithIndentification(activityStep, activityStepIdentification);
							if (searchedActivityStep != null)
							{
								// This break leaves only the inner loop; the check at the top of
								// the outer loop then stops the outer loop.
								break;
							}
						}
					}
				}
			}
			
			return searchedActivityStep;
		}

		/// <summary>
		/// Steps with children are unsubscribed and disposed together with their children, while
		/// suggested steps are only unsubscribed. The list is cleared at the end, so the presenter
		/// is empty afterwards.
		/// </summary>
		public void Dispose()
		{
			foreach (var activityStep in this)
			{
				if (activityStep.ListItemType != ActivityStepListItemType.Group)
				{
					DisposeActivityStep((ActivityStepWithChildren)activityStep);
				}
				else
				{
					if (!((IActivityStepGroup)activityStep).IsSuggestion)
					{
						foreach (ActivityStepWithChildren boundActivityStep in ((ActivityStepGroup)activityStep).ActivitySteps)
						{
							DisposeActivityStep(boundActivityStep);
						}
					}
					else
					{
						foreach (SuggestedActivityStep suggestedActivityStep in ((SuggestedActivityStepGroup)activityStep).ActivitySteps)
						{
							DisposeActivityStep(suggestedActivityStep);
						}
					}
				}
			}

			_activityStepListItems.Clear();
		}

		/// <summary>
		/// The constructor is private, so this is the only way to build a presenter. Awaiting
		/// InitializeAsync here means callers never receive an instance without counts,
		/// subscriptions and locks.
		/// </summary>
		internal static async Task<ActivityStepCollectionPresenter> CreateAsync(
			List<ActivityStepListItem> activityStepListItems,
			bool allActivityStepsHaveLockedSequence)
		{
			var presenter = new ActivityStepCollectionPresenter(activityStepListItems);
			await presenter.InitializeAsync(activityStepListItems, allActivityStepsHaveLockedSequence);
			
			return presenter;
		}

		/// <summary>
		/// Checks the step, then its deployed children, then its other children. A later match
		/// replaces an earlier one, so a match in ChildrenActivitySteps wins over the step itself.
		/// </summary>
		private ActivityStep GetActivityStepWithIndentification(ActivityStep activityStep, string activityStepIdentification)
		{
			ActivityStep searchedActivityStep = null;
			if (EqualActivityStepWithIdentification(activityStep, activityStepIdentification))
			{
				searchedActivityStep = activityStep;
			}
			if (activityStep is ActivityStepWithChildren activityStepWithChildren)
			{
				foreach (var childrenActivityStep in activityStepWithChildren.DeployedChildrenActivitySteps)
				{
					if (EqualActivityStepWithIdentification(childrenActivityStep, activityStepIdentification))
					{
						searchedActivityStep = childrenActivityStep;
						break;
					}
				}
				foreach (var childrenActivityStep in activityStepWithChildren.ChildrenActivitySteps)
				{
					if (EqualActivityStepWithIdentification(childrenActivityStep, activityStepIdentification))
					{
						searchedActivityStep = childrenActivityStep;
						break;
					}
				}
			}

			return searchedActivityStep;
		}

		/// <summary>
		/// A null or empty identification never matches, even when a step's identifier is empty
		/// too.
		/// </summary>
		private bool EqualActivityStepWithIdentification(ActivityStep activityStep, string activityStepIdentification)
		{
			return !string.IsNullOrEmpty(activityStepIdentification) && activityStep.UniqueIdentifier == activityStepIdentification;
		}

		/// <summary>
		/// Suggested steps have no children, so each adds exactly one to ActivityStepsAndChildrenCount.
		/// </summary>
		private async Task InitializeAsync(List<ActivityStepListItem> activityStepListItems, bool allActivityStepsHaveLockedSequence)
		{
			// Group members are unpacked, so each bound step and its children are hooked and
			// counted the same way as a top-level step.
			foreach (var item in activityStepListItems)
			{
				if (item.ListItemType != ActivityStepListItemType.Group)
				{
					var activityStep = (ActivityStepWithChildren)item;
					HookEvents(activityStep);
					ActivityStepsAndChildrenCount += GetActivityStepAndChildrenTotalCount(activityStep);
				}
				else
				{
					if (!((IActivityStepGroup)item).IsSuggestion)
					{
						foreach (ActivityStepWithChildren boundActivityStep in ((ActivityStepGroup)item).ActivitySteps)
						{
							HookEvents(boundActivityStep);
							ActivityStepsAndChildrenCount += GetActivityStepAndChildrenTotalCount(boundActivityStep);
						}
					}
					else
					{
						foreach (SuggestedActivityStep suggestedActivityStep in ((SuggestedActivityStepGroup)item).ActivitySteps)
						{
							HookEvents(suggestedActivityStep);
							ActivityStepsAndChildrenCount += 1;
						}
					}
				}
			}

			// Counted after hooking, so the starting value includes steps that were already
			// completed when the list was built.
			CompletedActivityStepCount = GetCompletedActivityStepsAndChildrenCount();

			await InitializeLocksAsync(allActivityStepsHaveLockedSequence);
		}

		/// <summary>
		/// Reverses HookEvents: each handler added there is removed here, then each child and
		/// finally the parent step is disposed.
		/// </summary>
		private void DisposeActivityStep(ActivityStepWithChildren activityStepWithChildren)
		{
			activityStepWithChildren.StatusChanged -= HandleActivityStepStatusChanged;
			if (activityStepWithChildren.DeployedChildrenActivitySteps != null)
			{
				foreach (var childrenActivityStep in activityStepWithChildren.DeployedChildrenActivitySteps)
				{
					childrenActivityStep.StatusChanged -= HandleActivityStepStatusChanged;
					childrenActivityStep.InternalDispose();
				}
			}
			if (activityStepWithChildren.ChildrenActivitySteps != null)
			{
				foreach (var childrenActivityStep in activityStepWithChildren.ChildrenActivitySteps)
				{
					childrenActivityStep.StatusChanged -= HandleActivityStepStatusChanged;
					childrenActivityStep.InternalDispose();
				}
			}
			activityStepWithChildren.InternalDispose();
		}

		/// <summary>
		/// Suggested steps are only unsubscribed, not disposed.
		/// </summary>
		private void DisposeActivityStep(SuggestedActivityStep suggestedActivityStep)
		{
			suggestedActivityStep.StatusChanged -= HandleActivityStepStatusChanged;
		}

		/// <summary>
		/// Counts the step itself plus both child lists, treating a null list as empty.
		/// </summary>
		private int GetActivityStepAndChildrenTotalCount(ActivityStepWithChildren activityStepWithChildren)
		{
			int count = 1;
			if (activityStepWithChildren.DeployedChildrenActivitySteps != null)
			{
				count += activityStepWithChildren.DeployedChildrenActivitySteps.Count;
			}
			if (activityStepWithChildren.ChildrenActivitySteps != null)
			{
				count += activityStepWithChildren.ChildrenActivitySteps.Count;
			}

			return count;
		}

		/// <summary>
		/// Flattens the list in display order: each step is followed by its deployed children and
		/// then its other children. Non-suggestion groups add their own flattened steps, and
		/// suggestion groups add nothing. This order decides which step locks which.
		/// </summary>
		private List<ActivityStep> GetAllActivityStepsAndChildren()
		{
			var allActivityStepsAndChildren = new List<ActivityStep>();
			foreach (var activityStepListItem in this)
			{
				if (activityStepListItem.ListItemType == ActivityStepListItemType.Item)
				{
					var activityStep = (ActivityStepWithChildren)activityStepListItem;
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
				else if (!((IActivityStepGroup)activityStepListItem).IsSuggestion)
				{
					var activityStepGroup = (ActivityStepGroup)activityStepListItem;
					allActivityStepsAndChildren.AddRange(activityStepGroup.GetAllActivityStepsAndChildren());
				}
			}

			return allActivityStepsAndChildren;
		}

		/// <summary>
		/// Adds one for the step if it is completed and one for each completed child in either
		/// list. The result ranges from 0 to the value GetActivityStepAndChildrenTotalCount gives
		/// for the same step.
		/// </summary>
		private int GetCompletedActivityStepAndChildrenCount(ActivityStepWithChildren activityStepWithChildren)
		{
			var completedActivityStepsAndChildrenCount = 0;
			if (activityStepWithChildren.Status == ActivityStepStatus.Completed)
			{
				completedActivityStepsAndChildrenCount++;
			}
			if (activityStepWithChildren.DeployedChildrenActivitySteps != null)
			{
				foreach (var childrenActivityStep in activityStepWithChildren.DeployedChildrenActivitySteps)
				{
					if (childrenActivityStep.Status == ActivityStepStatus.Completed)
					{
						completedActivityStepsAndChildrenCount++;
					}
				}
			}
			if (activityStepWithChildren.ChildrenActivitySteps != null)
			{
				foreach (var childrenActivityStep in activityStepWithChildren.ChildrenActivitySteps)
				{
					if (childrenActivityStep.Status == ActivityStepStatus.Completed)
					{
						completedActivityStepsAndChildrenCount++;
					}
				}
			}

			return completedActivityStepsAndChildrenCount;
		}

		/// <summary>
		/// Returns 1 for a completed suggested step and 0 otherwise.
		/// </summary>
		private int GetCompletedSuggestionActivityStepCount(SuggestedActivityStep activityStepWithChildren)
		{
			var completedActivityStepsAndChildrenCount = 0;
			if (activityStepWithChildren.Status == ActivityStepStatus.Completed)
			{
				completedActivityStepsAndChildrenCount++;
			}
			return completedActivityStepsAndChildrenCount;
		}

		/// <summary>
		/// Walks the list in the same shape as InitializeAsync, so completed steps are counted over
		/// the same set as ActivityStepsAndChildrenCount.
		/// </summary>
		private int GetCompletedActivityStepsAndChildrenCount()
		{
			var completedActivityStepsAndChildrenCount = 0;
			foreach (var item in this)
			{
				if (item.ListItemType != ActivityStepListItemType.Group)
				{
					completedActivityStepsAndChildrenCount += GetCompletedActivityStepAndChildrenCount((ActivityStepWithChildren)item);
				}
				else
				{
					if (!((IActivityStepGroup)item).IsSuggestion)
					{
						foreach (ActivityStepWithChildren boundActivityStep in ((ActivityStepGroup)item).ActivitySteps)
						{
							completedActivityStepsAndChildrenCount += GetCompletedActivityStepAndChildrenCount(boundActivityStep);
						}
					}
					else
					{
						foreach (SuggestedActivityStep suggestedActivityStep in ((SuggestedActivityStepGroup)item).ActivitySteps)
						{
							completedActivityStepsAndChildrenCount += GetCompletedSuggestionActivityStepCount(suggestedActivityStep);
						}
					}
				}
			}

			return completedActivityStepsAndChildrenCount;
		}

		/// <summary>
		/// Runs on every status change, even when the recount is unchanged.
		/// </summary>
		private void HandleActivityStepStatusChanged(object sender, EventArgs e)
		{
			var completedActivityStepCount = GetCompletedActivityStepsAndChildrenCount();
			CompletedActivityStepCount = completedActivityStepCount;
			// The local copy keeps the delegate fixed between the null check and the posted call,
			// even if subscribers change in the meantime. Handlers run through the UI context,
			// possibly after this method has returned.
			var handlerCopy = CompletedActivityStepCountChanged;
			if (handlerCopy != null)
			{
				ApplicationSessionContext.Instance.PostInUiContext(() => handlerCopy(this, EventArgs.Empty));
			}
		}

		/// <summary>
		/// Subscribes the step and the children in both lists; DisposeActivityStep removes the same
		/// handlers.
		/// </summary>
		private void HookEvents(ActivityStepWithChildren activityStep)
		{
			activityStep.StatusChanged += HandleActivityStepStatusChanged;
			if (activityStep.DeployedChildrenActivitySteps != null)
			{
				foreach (var childrenActivityStep in activityStep.DeployedChildrenActivitySteps)
				{
					childrenActivityStep.StatusChanged += HandleActivityStepStatusChanged;
				}
			}
			if (activityStep.ChildrenActivitySteps != null)
			{
				foreach (var childrenActivityStep in activityStep.ChildrenActivitySteps)
				{
					childrenActivityStep.StatusChanged += HandleActivityStepStatusChanged;
				}
			}
		}

		private void HookEvents(SuggestedActivityStep activityStep)
		{
			activityStep.StatusChanged += HandleActivityStepStatusChanged;
		}

		/// <summary>
		/// When allActivityStepsHaveLockedSequence is true, all steps of non-suggestion items form
		/// one chain, and each step after the first is locked by the nearest enabled step before
		/// it. Example: for A, B, C with B disabled, B is locked by A and C is also locked by A.
		/// Otherwise only groups whose own sequence is locked build a chain, and only within that
		/// group.
		/// </summary>
		private async Task InitializeLocksAsync(bool allActivityStepsHaveLockedSequence)
		{
			if (allActivityStepsHaveLockedSequence)
			{
				var activityRepository = new ActivityRepository();
				var activitySteps = GetAllActivityStepsAndChildren();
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
			else
			{
				foreach (var activityStepListItem in this)
				{
					if (activityStepListItem.ListItemType == ActivityStepListItemType.Group &&
						!((IActivityStepGroup)activityStepListItem).IsSuggestion)
					{
						await ((ActivityStepGroup)activityStepListItem).InitializeLocksAsync();
					}
				}
            }
		}
	}
}
