/*
 * Driver's log management modes in which several aliases share 1 and 2; no member has value 3, so
 * casting 3 gives an unnamed value.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum DriversLogManagementType
    {
        NoCars = 0,
        Free = 1,
        Mandatory = 2,
        JourneyMandatory = Mandatory,
        MandatoryTracking = Mandatory,
        Driver = Free,
        StartFromDriversLogModule = 4,
        VisitBased = 5,
    }
}
