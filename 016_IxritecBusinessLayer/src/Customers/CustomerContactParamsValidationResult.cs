/*
 * Collects CustomerContactParamsValidationError codes for a contact; ValidateCustomerParams
 * creates it and Save reads its IsValid.
 */
namespace Ixritec.BusinessLayer.Customers
{
    using Infrastructure;

    /// <summary>
    /// Customer Contact parameters validation result.
    /// </summary>
    public class CustomerContactParamsValidationResult : ValidationResult<CustomerContact, CustomerContactParamsValidationError>
    {
        internal CustomerContactParamsValidationResult(CustomerContact item)
            : base(item)
        {
        }
    }
}
