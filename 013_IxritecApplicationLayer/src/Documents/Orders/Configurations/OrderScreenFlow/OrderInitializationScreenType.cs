/*
 * Initial order screen choices: order rows, campaigns or order header.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderScreenFlow
{
    public enum OrderInitializationScreenType
    {
        OrderRows,
        Campaigns,
        OrderHeader
    }
}
