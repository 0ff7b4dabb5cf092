/*
 * Chooses how the assortment is organised: by listings or by one of three hierarchies.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum AssortmentMode
    {
        Listings = 0,
        ProductHierarchy = 1,
        BrandHierarchy = 2,
        AssortmentProductHierarchy = 3
    }
}
