/*
 * Application-layer product wrapper for POS materials that adds nothing to the base Product.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class PosMaterialProduct : Ixritec.ApplicationLayer.Products.Product
    {
        public PosMaterialProduct(Product product) : base(product)
        {
        }
    }
}
