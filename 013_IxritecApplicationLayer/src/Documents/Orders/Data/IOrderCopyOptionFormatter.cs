
/*
 * Supplies the display labels for the four order copy options, which pair discounts or no
 * discounts with whole order or rows only.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Data
{
    public interface IOrderCopyOptionFormatter
    {
        string WithDiscounts { get; }
        string WithoutDiscounts { get; }
        string RowsOnlyWithDiscounts { get; }
        string RowsOnlyWithoutDiscounts { get; }
    }
}
