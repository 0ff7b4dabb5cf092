/*
 * Compensation states with explicit codes; Draft is 0 and therefore the default.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    public enum CompensationStatus
    {
        Draft = 0,
        Created = 1,
        Cancelled = 2,
        Accepted = 3,
        Delivered = 4
    }
}
