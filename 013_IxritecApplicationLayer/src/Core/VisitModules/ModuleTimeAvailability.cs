/*
 * Time availability of a module; OnActivity is 0, unlike ModuleAvailability's ordering.
 */
namespace Ixritec.ApplicationLayer.Core.VisitModules
{
    public enum ModuleTimeAvailability
    {
        OnActivity,
        OutsideOfActivity,
        AnyTime,
        None
    }
}
