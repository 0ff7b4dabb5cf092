/*
 * Base for activity steps that are offered as suggestions: subclasses supply the identity, the
 * status and the async status changes, and this class fixes the list item kind and marks every
 * step as a suggestion rather than a recommendation.
 */
#region using

using System;
using System.Threading.Tasks;

#endregion

namespace Ixritec.ApplicationLayer.Activities
{
	public abstract class SuggestedActivityStep : ActivityStepListItem, IActivityStep
	{
		public abstract ActivityStepType Type { get; }

		public abstract string UniqueIdentifier { get; }

		public abstract ActivityStepStatus Status { get; }

		public bool IsSuggestion
		{
			get { return true; }
		}

		public bool IsRecommendation
		{
			get { return false; }
		}

		public abstract bool CanMarkAsNotCompleted { get; }

		public override ActivityStepListItemType ListItemType
		{
			get { return ActivityStepListItemType.Item; }
		}

		public abstract Task<bool> CanMarkAsTodoAsync();

		public abstract Task<string> GetDescriptionAsync();

		public abstract Task<bool> MarkAsCompletedAsync();

		public abstract Task MarkAsNotCompletedAsync();

		public abstract Task MarkAsTodoAsync();

		protected void RaiseStatusChangedEvent()
		{
			var appContext = ApplicationSessionContext.Instance;

			// The handler is copied to a local so that an unsubscribe after the null check cannot
			// leave a null delegate to call.
			var statusChangedHandler = this.StatusChanged;

			if (statusChangedHandler != null)
			{
				// Subscribers are called later on the UI context, not on the caller's thread.
				appContext.PostInUiContext(() => statusChangedHandler(this, EventArgs.Empty));
			}
		}

		public event EventHandler StatusChanged;
	}
}
