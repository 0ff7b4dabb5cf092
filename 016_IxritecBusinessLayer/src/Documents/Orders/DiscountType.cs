/// <summary>
/// Discount type of row and also header. Possible values are:
/// 0 - PercentageDiscount
/// 1 - ValueDiscount
/// 2 - SpecialPrice
/// </summary>
namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Values are fixed at 0, 1 and 2, as the header comment lists.
    /// </summary>
    public enum DiscountType
    {
        PercentageDiscount = 0,
        ValueDiscount = 1,
        SpecialPrice = 2
    }
}
