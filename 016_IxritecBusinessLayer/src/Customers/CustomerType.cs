/*
 * Internal customer kinds with explicit values 1 and 2; default(CustomerType) is 0, which names no
 * member.
 */
namespace Ixritec.BusinessLayer.Customers
{
    internal enum CustomerType
    {
        Customer = 1,
        Contact = 2,
    }
}
