using BlCompensatedItemMinimalUomValidationResult = Ixritec.BusinessLayer.Documents.Compensations.CompensatedItemMinimalUomValidationResult;
using BlCompensatedItemValidationResult = Ixritec.BusinessLayer.Documents.Compensations.CompensatedItemValidationResult;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    ///     MinimalUom validation result presenter
    /// </summary>
    public class CompensatedItemMinimalUomValidationResult : CompensatedItemValidationResult
    {
        /// <summary>
        /// The explicit upcast selects the base constructor that takes the general business-layer
        /// result.
        /// </summary>
        internal CompensatedItemMinimalUomValidationResult(BlCompensatedItemMinimalUomValidationResult compensatedItemValidationResult) : base((BlCompensatedItemValidationResult)compensatedItemValidationResult)
        {
            // Copied once at construction, so later changes on the source result are not reflected
            // here.
            MinimalUom = compensatedItemValidationResult.MinimalUom;
        }

        /// <summary>
        ///     Gets the expected minimum unit of measure.
        /// </summary>
        public string MinimalUom { get; }
    }
}
