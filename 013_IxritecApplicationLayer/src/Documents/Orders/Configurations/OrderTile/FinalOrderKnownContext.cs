/*
 * Internal context for final orders: Customer or SalesTeam.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile
{
    internal enum FinalOrderKnownContext
    {
        Customer,
        SalesTeam
    }
}
