/*
 * Wraps a business-layer returnable together with the product it belongs to, exposing the
 * returnable's quantity and the atomic package of that parent product.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Products
{
    public class ProductReturnable : Product
    {
        private readonly BusinessLayer.Products.ProductReturnable _productReturnable;
        private readonly Product _parentProduct;

        internal ProductReturnable(BusinessLayer.Products.ProductReturnable productReturnable, Product parentProduct)
            : base(productReturnable)
        {
            _productReturnable = productReturnable;
            _parentProduct = parentProduct;           
        }

        public int Quantity
        {
            get { return _productReturnable.Quantity; }
        }

        /// <summary>
        /// The packaging is taken from the parent product, not from the returnable itself. The
        /// result is null when the parent has no atomic packaging.
        /// </summary>
        public async Task<ProductPackage> GetAtomicPackageOfMainProductAsync()
        {
            ProductPackage atomicPackage = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var productPackaging = _parentProduct.BlProduct.GetAtomicPackaging();
                if (productPackaging != null)
                {
                    atomicPackage = new ProductPackage(productPackaging);
                }
            });
            return atomicPackage;
        }
    }
}
