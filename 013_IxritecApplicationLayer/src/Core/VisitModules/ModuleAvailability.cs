/*
 * When a module is usable; AnyTime is 0 here but 2 in ModuleTimeAvailability.
 */
namespace Ixritec.ApplicationLayer.Core.VisitModules
{
    public enum ModuleAvailability
    {
        AnyTime,
        OnActivity,
        OutsideOfActivity,
        Never
    }
}
