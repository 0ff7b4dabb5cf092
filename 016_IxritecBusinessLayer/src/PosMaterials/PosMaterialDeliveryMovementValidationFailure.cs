/*
 * Single failure: a delivery's proposed date lies in the past.
 */
namespace Ixritec.BusinessLayer.PosMaterials
{
    public enum PosMaterialDeliveryMovementValidationFailure
    {
        ProposedDateInThePastIsNotAllowed
    }
}
