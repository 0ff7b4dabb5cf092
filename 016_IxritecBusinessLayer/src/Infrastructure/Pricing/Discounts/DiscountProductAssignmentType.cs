/*
 * Which products a discount covers: all (0, the default), one product, a list, a group or a
 * category.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts
{
    internal enum DiscountProductAssignmentType
    {
        AllProducts = 0,
        SingleProduct,
        ListOfProducts,
        ProductGroup,
        ProductCategory,
    }
}
