namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// One failed contact validation is reported as OneOrMoreCustomerContactValidationsFailed
    /// rather than as each error.
    /// </summary>
    public enum CustomerRelationShipValidationError
    {
        /// <summary>
        /// Any of customer and contact validation errors for the particular relationship.
        /// </summary>
        OneOrMoreCustomerContactValidationsFailed,

        ContactIsMandatory,

        CustomerIsMandatory,

        TheSameRelationshipAlreadyExists
    }
}
