/*
 * Lists the field checks an absence request can fail when validated.
 */
namespace Ixritec.ApplicationLayer.Absences
{
    public enum AbsenceRequestValidation
    {
        TypeIsEmpty,
        StartIsEmpty,
        EndIsEmpty,
        EndBeforeStart,
        StartTimeIsEmpty,
        EndTimeIsEmpty,
    }
}
