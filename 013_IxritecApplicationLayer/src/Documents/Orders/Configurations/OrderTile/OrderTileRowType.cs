/*
 * Row kinds of an order tile: header, title, standard or empty.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile
{
    public enum OrderTileRowType
    {
        Header,
        Title,
        Standard,
        Empty
    }
}
