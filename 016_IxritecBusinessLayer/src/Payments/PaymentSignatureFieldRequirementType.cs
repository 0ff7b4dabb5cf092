/*
 * Signature requirement without a Hidden option, so Optional is 0 here, not 1 as in
 * PaymentFieldRequirementType.
 */
namespace Ixritec.BusinessLayer.Payments
{
    public enum PaymentSignatureFieldRequirementType
    {
        Optional,
        Mandatory
    }
}
