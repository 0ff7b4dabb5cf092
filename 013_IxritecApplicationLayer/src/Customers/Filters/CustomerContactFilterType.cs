/*
 * Names the customer contact filter kinds; CustomerRelationType is the only one.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    public enum CustomerContactFilterType
    {
        CustomerRelationType
    }
}
