/*
 * Failures for Pos audit items without a serial number: form, reason and answer checks, valued 0
 * to 2.
 */
namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public enum PosAuditItemWithoutSerialNumberValidationFailure
    {
        OneOrMoreFormQuestionValidationsFailed,
        ReasonHasNoValue,
        InvalidFormAnswer
    }
}
