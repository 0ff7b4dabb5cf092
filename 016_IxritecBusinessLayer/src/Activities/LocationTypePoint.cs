/*
 * Kinds of location point, with explicit values 0, 1 and 2.
 */
namespace Ixritec.BusinessLayer.Activities
{
    public enum LocationTypePoint
    {
        Home = 0,
        Depot = 1,
        Customer = 2
    }
}
