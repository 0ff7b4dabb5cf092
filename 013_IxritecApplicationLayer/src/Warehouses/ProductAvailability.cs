/*
 * Wraps a business-layer availability record for one product so the application layer can show its
 * quantity together with the product, its warehouse and a chosen package. Instances come only from
 * Create, which picks the package, wraps the product and warehouse, and fills the private fields
 * through an object initializer. The properties then read those fields or the wrapped record, and
 * QuantityInDefaultPackage converts the raw quantity into units of the chosen package.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Warehouses
{
    public class ProductAvailability
    {
        /// <summary>
        /// Wrapped business-layer record; Quantity and ProductName read through to it on every
        /// access.
        /// </summary>
        private readonly BusinessLayer.Warehouses.ProductAvailability _productAvailability;

        /// <summary>
        /// These three are set only by Create's object initializer; the product is null when the
        /// record has no product, and the package is null when the product has no packages at all.
        /// </summary>
        private Product _product;
        private ProductPackage _productPackage;
        private Warehouse _warehouse;

        private ProductAvailability(BusinessLayer.Warehouses.ProductAvailability productAvailability)
        {
            _productAvailability = productAvailability;
        }

        public Product Product => _product;

        public Warehouse Warehouse => _warehouse;

        public ProductPackage DefaultPackage => _productPackage;

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal Quantity => _productAvailability.Quantity;

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal QuantityInDefaultPackage
        {
            get
            {
                decimal result = _productAvailability.Quantity;

                // With no package, or a package of zero units, the raw quantity is returned
                // unchanged, which also avoids dividing by zero.
                if (_productPackage != null && _productPackage.Qty != 0)
                {
                    if (_product != null && _product.IsWithFractionalQuantity)
                    {
                        // Fractional products keep three decimals: 25 units in packages of 12 give
                        // 2.083.
                        result = System.Math.Round(_productAvailability.Quantity / _productPackage.Qty, 3);
                    }
                    else if (_product != null && !_product.IsWithFractionalQuantity)
                    {
                        // Whole-unit products round to an integer: 25 / 12 = 2.083 becomes 2;
                        // Math.Round rounds midpoints to the even neighbour, so 2.5 would also
                        // give 2.
                        result = System.Math.Round(_productAvailability.Quantity / _productPackage.Qty, 0);
                    }
                    else
                    {
                        // Only reached when there is no product, so the quotient stays unrounded.
                        result = _productAvailability.Quantity / _productPackage.Qty;
                    }
                }

                return result;
            }
        }

        public string ProductName => _productAvailability.ProductName;

        /// <summary>
        /// Marked as needing the custom scheduler; it may load all of the product's packages.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static ProductAvailability Create(BusinessLayer.Warehouses.ProductAvailability productAvailability, BusinessLayer.Warehouses.Warehouse warehouse)
        {

            Products.ProductPackage productPackage = null;
            if (productAvailability.Product != null)
            {
                var bProductPackage = productAvailability.Product.GetDefaultPackage();

                // Without a default package, the package with the smallest unit count stands in;
                // the package list is loaded before it is ordered, and an empty list leaves no
                // package.
                if (bProductPackage == null)
                {
                    var allProductPackage = productAvailability.Product.GetAllPackages();
                    allProductPackage.LoadItems();
                    bProductPackage = allProductPackage.OrderBy(x => x.Qty).FirstOrDefault();
                }

                if (bProductPackage != null)
                {
                    productPackage = new Products.ProductPackage(bProductPackage);
                }
            }

            // The initializer can set the private fields because it runs inside the class.
            var product = new ProductAvailability(productAvailability)
            {
                _product = productAvailability.Product == null ? null : new Product(productAvailability.Product),
                _productPackage = productPackage,
                _warehouse = Warehouse.Create(warehouse, null),

            };

            return product;
        }
    }
}
