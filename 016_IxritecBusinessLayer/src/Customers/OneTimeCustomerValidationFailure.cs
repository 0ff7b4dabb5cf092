/*
 * The only failure reason for one-time customer validation: a mandatory field is empty.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum OneTimeCustomerValidationFailure
    {
        MandatoryFieldHasNoValue,
    }
}
