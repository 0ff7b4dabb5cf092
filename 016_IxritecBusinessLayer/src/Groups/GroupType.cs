/*
 * Group kinds: Customer 1, Product 2, User 3, Route 5; the value 4 names no member.
 */
namespace Ixritec.BusinessLayer.Groups
{
    internal enum GroupType
    {
        Customer = 1,
        Product,
        User,
        Route = 5,
    }
}
