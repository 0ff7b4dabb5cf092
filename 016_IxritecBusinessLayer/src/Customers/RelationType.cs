/*
 * Relation kinds with explicit codes 100, 200 and 400, so reordering the members changes no value.
 */
namespace Ixritec.BusinessLayer.Customers
{
    public enum RelationType
    {
        CustomerCustomer = 100,
        CustomerContact = 200,
        ContactContact = 400
    }
}
