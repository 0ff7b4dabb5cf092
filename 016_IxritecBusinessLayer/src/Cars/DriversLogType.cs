/*
 * Driver's log kinds: Business is 0, the default; Private is 1.
 */
namespace Ixritec.BusinessLayer.Cars
{
    public enum DriversLogType
    {
        Business = 0,
        Private = 1
    }
}
