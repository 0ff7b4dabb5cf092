/*
 * Internal order item type; Normal, value 1, is the only member.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    internal enum OrderItemIntType
    {
        Normal = 1,
    }
}
