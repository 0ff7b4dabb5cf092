/*
 * Defines the single route filter choice, My, fixed at -1.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public enum RouteFilterType
    {
        My = -1
    }
}
