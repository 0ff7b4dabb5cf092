/*
 * Where a module is offered: Dashboard, the default, or CustomerDetails.
 */
namespace Ixritec.ApplicationLayer.Core.VisitModules
{
    public enum ModulePlaceAvailability
    {
        Dashboard,
        CustomerDetails
    }
}
