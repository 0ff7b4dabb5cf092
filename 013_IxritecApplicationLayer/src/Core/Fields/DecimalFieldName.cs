/*
 * Decimal field identifiers; Reserved is value 0, so it is the default.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public enum DecimalFieldName
    {
        Reserved,

        GenInfo,

        Quantity,

        CommitmentAmount,

        InventoryQuantity,

        PercentageDiscount,

        SpecialPriceDiscount
    }
}
