/*
 * Kinds of location point: home, depot, customer or current position.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum LocationTypePoint
    {
        Home,
        Depot,
        Customer,
        Current,
    }
}
