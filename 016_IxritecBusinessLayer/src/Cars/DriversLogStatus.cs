/*
 * Driver's log states New, InProgress and Final, numbered 0 to 2.
 */
namespace Ixritec.BusinessLayer.Cars
{
    public enum DriversLogStatus
    {
        New = 0,
        InProgress = 1,
        Final = 2
    }
}
