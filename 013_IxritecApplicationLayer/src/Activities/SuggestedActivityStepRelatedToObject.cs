/*
 * Abstract base for suggested activity steps tied to another object.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public abstract class SuggestedActivityStepRelatedToObject : SuggestedActivityStep
    {
    }
}
