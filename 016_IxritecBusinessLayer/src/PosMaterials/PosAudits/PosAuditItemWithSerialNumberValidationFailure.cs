/*
 * Item validation failures; SerialNumberHasNoValue takes 2, so InvalidFormAnswer is 3 here but 2
 * in the enum for items without a serial number.
 */
namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public enum PosAuditItemWithSerialNumberValidationFailure
    {
        OneOrMoreFormQuestionValidationsFailed,
        ReasonHasNoValue,
        SerialNumberHasNoValue,
        InvalidFormAnswer
    }
}
