/*
 * Territory filter choices: the special options are negative, while Territory is 0.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public enum TerritoryFilterType
    {
        My = -2,
        MyAndSubterritories = -3,
        Alternate = -4,
        Territory = 0
    }
}
