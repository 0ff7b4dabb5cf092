/*
 * Validation failures for customer contact input: one when both name and surname are empty, and
 * the rest for fields that are too long.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum CustomerContactParamsValidationError
    {
        NameOrSurnameMustBeFilled = 0,
        SurnameTooLong = 1,
        NameTooLong = 2,
        TitleTooLong = 3,
        SalutationTooLong = 4,
        PhoneTooLong = 5,
        MobileTooLong = 6,
        FaxTooLong = 7,
        EmailTooLong = 8,
    }
}
