/*
 * Reasons a customer modification request draft fails validation.
 */
namespace Ixritec.ApplicationLayer.Customers
{
    public enum CustomerModificationRequestDraftValidationError
    {
        NameIsMissing,
        NoSalesTeamAssigned,
        FormAnswerContainsError
    }
}
