/*
 * When deposits are entered; DayStartAndEnd, DayStart and DayEnd alias Both, DuringTrip and
 * EndOfTrip in that order.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum EnterDepositMode
    {
        Disabled = 0,
        Both = 1,
        DuringTrip = 2,
        EndOfTrip = 3,
        DayStartAndEnd = Both,
        DayStart = DuringTrip,
        DayEnd = EndOfTrip,
        OrderOnly = 4,
    }
}
