/*
 * Compensation item kinds coded 2 and 3; values 0 and 1 name no member.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    internal enum CompensationItemType
    {
        Compensated = 2,
        Compensation = 3,
    }
}
