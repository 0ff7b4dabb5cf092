/*
 * Internal order product list kinds: available, ordered or template products.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    internal enum OrderProductListPresenterType
    {
        Available = 0,
        Ordered,
        Template
    }
}
