/*
 * Base for entries in an activity step list, which report their kind through ListItemType before
 * callers cast them.
 */
namespace Ixritec.ApplicationLayer.Activities
{
	public abstract class ActivityStepListItem
	{
		public abstract ActivityStepListItemType ListItemType { get; }
	}
}
