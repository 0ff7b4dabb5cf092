/*
 * Immutable pairing of a product with its position in a presenter's product list, built during
 * barcode identification.
 */
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Products.Data
{
    public class ProductArgs {
        public ProductArgs(Product product, int index) {
            Product = product;
            Index = index;
        }

        public Product Product { get; private set; }
        public int Index { get; private set; }
    }
}
