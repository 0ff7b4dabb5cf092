/*
 * Carries a business-layer default-unit validation result into the application layer, passing it
 * to the base class and copying its DefaultUom string once at construction.
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationItemDefaultUomValidationResult : CompensationItemValidationResult
    {
        internal CompensationItemDefaultUomValidationResult(BusinessLayer.Documents.Compensations.CompensationItemDefaultUomValidationResult compensationItemValidationResult)
            : base(compensationItemValidationResult)
        {
            DefaultUom = compensationItemValidationResult.DefaultUom;
        }

        public string DefaultUom { get; }
    }
}
