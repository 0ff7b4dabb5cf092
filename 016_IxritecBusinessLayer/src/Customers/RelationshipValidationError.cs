/*
 * Reasons a relationship fails validation, including a duplicate of an existing relation.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum RelationshipValidationError
    {
        ContactIsMandatory,
        ContactParamsErrors,
        CustomerIsMandatory,
        TheSameRelationAlreadyExists,
    }
}
