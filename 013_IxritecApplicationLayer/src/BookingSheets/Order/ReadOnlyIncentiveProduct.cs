/*
 * Gives a read-only view of a business incentive product; Create, run on the scheduler, wraps the
 * optional product and unit once, and every other property reads through to the business object.
 */
#region using

using JetBrains.Annotations;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Products;

#endregion

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class ReadOnlyIncentiveProduct
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.ReadOnlyIncentiveProduct _readOnlyIncentiveProduct;

        /// <summary>
        /// Set only in Create; null when the business object has no product.
        /// </summary>
        private Ixritec.ApplicationLayer.Products.Product _product;
        /// <summary>
        /// Set only in Create; null when the business object has no unit.
        /// </summary>
        private ProductPackage _unit;

        private ReadOnlyIncentiveProduct(Ixritec.BusinessLayer.BookingSheets.Order.ReadOnlyIncentiveProduct readOnlyIncentiveProduct)
        {
            _readOnlyIncentiveProduct = readOnlyIncentiveProduct;
        }

        [CanBeNull]
        public Ixritec.ApplicationLayer.Products.Product Product => _product;

        [CanBeNull]
        public ProductPackage Unit => _unit;

        /// <summary>
        /// The limit fits these attributes: 7 digits before the point plus 3 after makes the 10
        /// allowed digits.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal Quantity =>
            _readOnlyIncentiveProduct.Quantity.HasValue
                ? _readOnlyIncentiveProduct.Quantity.Value
                : 0;

        [NotNull]
        public string ProductName => _readOnlyIncentiveProduct.ProductName;

        [NotNull]
        public string ProductLongName => _readOnlyIncentiveProduct.ProductLongName;

        [NotNull]
        public string UnitName => _readOnlyIncentiveProduct.UnitName;

        [SchedulerInvocationRequired]
        internal static ReadOnlyIncentiveProduct Create(Ixritec.BusinessLayer.BookingSheets.Order.ReadOnlyIncentiveProduct readOnlyIncentiveProduct)
        {
            // The initializer can set private fields because it runs inside the class, and the
            // wrappers are built once here rather than on every read.
            var result = new ReadOnlyIncentiveProduct(readOnlyIncentiveProduct)
            {
                _product = readOnlyIncentiveProduct.Product != null ? new Ixritec.ApplicationLayer.Products.Product(readOnlyIncentiveProduct.Product) : null,
                _unit = readOnlyIncentiveProduct.Unit != null ? new ProductPackage(readOnlyIncentiveProduct.Unit) : null,
            };

            return result;
        }
    }
}
