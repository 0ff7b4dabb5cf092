/*
 * Pricing item shape: plain row, combo product row, combo member row, or product.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    internal enum DocumentItemType
    {
        Row = 0,
        ComboProductRow,
        ComboMemberRow,
        Product,
    }
}
