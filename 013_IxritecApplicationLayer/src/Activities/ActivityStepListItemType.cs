/*
 * Marks an activity step list entry as a group or an item.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum ActivityStepListItemType
    {
        Group,
        Item
    }
}
