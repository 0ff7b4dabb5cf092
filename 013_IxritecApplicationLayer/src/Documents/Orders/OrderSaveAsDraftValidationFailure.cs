/*
 * Save-as-draft failures for orders, numbered from 1, so the default value 0 matches no member.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public enum OrderSaveAsDraftValidationFailure
    {
        OneOrMoreOneTimePartnerValidationsFailed = 1,
        MandatoryFieldHasNoValue = 2
    }
}
