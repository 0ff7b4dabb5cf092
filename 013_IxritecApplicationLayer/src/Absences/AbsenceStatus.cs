/*
 * Absence request states; numbering starts at 1, so the zero default names no state.
 */
namespace Ixritec.ApplicationLayer.Absences
{
    public enum AbsenceStatus
    {
        Pending = 1,
        Approved = 2,
        Rejected = 3,
        Cancelled = 4,
    }
}
