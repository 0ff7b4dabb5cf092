/*
 * Names the screens a stored filter can belong to, starting with Customers at 0.
 */
namespace Ixritec.ApplicationLayer.Customers
{
    public enum StoredFilterScreenUsage
    {
        Customers = 0,
        AddToRoute,
        RoutePlanning,
        RouteTemplates
    }
}
