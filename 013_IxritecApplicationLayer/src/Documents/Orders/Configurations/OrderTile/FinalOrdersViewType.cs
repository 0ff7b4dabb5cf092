/*
 * View choice for final orders: BuiltIn (0) or Custom (1).
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile
{
    public enum FinalOrdersViewType
    {
        BuiltIn,

        Custom
    }
}
