using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
    /// <summary>
    /// Represents the result triggered when the compensated item is taking product in an UOM that is different to the minimal UOM.
    /// </summary>
    public class CompensatedItemMinimalUomValidationResult : CompensatedItemValidationResult
    {
        /// <summary>
        /// The failure kind is always TakenProductIsInDifferentThanMinimalUom; only the type and
        /// the UOM vary.
        /// </summary>
        internal CompensatedItemMinimalUomValidationResult(ValidationResultType type, string minimalUom) :
            base(type, CompensatedItemValidationFailure.TakenProductIsInDifferentThanMinimalUom)
        {
            MinimalUom = minimalUom;
        }

        /// <summary>
        /// Gets the UOM that should be taken.
        /// </summary>
        /// <returns>UOM of the taken product.</returns>
        public string MinimalUom { get; }
    }
}
