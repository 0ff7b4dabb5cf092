/*
 * Time split modes; Off is an alias sharing value 0 with No.
 */
namespace Ixritec.BusinessLayer.Activities
{
    public enum ActivityTimeSplit
    {
        No = 0,
        Manual = 1,
        Auto = 2,
        Off = No,
    }
}
