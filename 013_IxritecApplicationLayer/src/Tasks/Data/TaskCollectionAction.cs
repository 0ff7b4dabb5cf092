/*
 * Kinds of edit to a task collection: add, remove or change.
 */
namespace Ixritec.ApplicationLayer.Tasks.Data
{
    public enum TaskCollectionAction
    {
        Add,
        Remove,
        Change
    }
}
