/*
 * Absence states, values 1 to 4, stored as text by the converter.
 */
namespace Ixritec.BusinessLayer.Absences
{
    public enum AbsenceStatus
    {
        Pending = 1,
        Approved = 2,
        Rejected = 3,
        Canceled = 4
    }
}
