/*
 * Single failure: a pickup's proposed date lies in the past.
 */
namespace Ixritec.BusinessLayer.PosMaterials
{
    public enum PosMaterialPickupMovementValidationFailure
    {
        ProposedDateInThePastIsNotAllowed
    }
}
