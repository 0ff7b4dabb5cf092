/*
 * Whether a payment field is hidden, optional or mandatory, valued 0 to 2.
 */
namespace Ixritec.BusinessLayer.Payments
{
    public enum PaymentFieldRequirementType
    {
        Hidden,
        Optional,
        Mandatory
    }
}
