/*
 * Internal order kinds: final order 0, draft 1, template 2.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
    internal enum OrderType
    {
        FinalOrder = 0,
        OrderDraft,
        OrderTemplate,
    }
}
