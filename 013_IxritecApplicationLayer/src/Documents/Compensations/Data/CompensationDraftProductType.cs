/*
 * Kind of a compensation draft product: Compensation (0) or Compensated (1).
 */
namespace Ixritec.ApplicationLayer.Documents.Compensations.Data
{
    public enum CompensationDraftProductType
    {
        Compensation,
        Compensated,
    }
}
