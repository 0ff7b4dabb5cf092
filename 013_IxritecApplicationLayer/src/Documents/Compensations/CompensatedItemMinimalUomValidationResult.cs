using BlCompensatedItemMinimalUomValidationResult = Ixritec.BusinessLayer.Documents.Compensations.CompensatedItemMinimalUomValidationResult;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    ///     MinimalUom validation result presenter
    /// </summary>
    public class CompensatedItemMinimalUomValidationResult : CompensatedItemValidationResult
    {
        internal CompensatedItemMinimalUomValidationResult(BlCompensatedItemMinimalUomValidationResult compensatedItemValidationResult) : base(compensatedItemValidationResult)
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
