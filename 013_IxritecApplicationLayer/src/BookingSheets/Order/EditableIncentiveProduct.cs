/*
 * Wraps a business-layer incentive product line so it can act as a product-basket item, with
 * quantity and unit writes going straight through to the wrapped line. Instances come only from
 * Create, which picks the unit from the line's stored package or else from the product's first
 * package. The basket sees a quantity and package only when a unit is set and the quantity is
 * positive. Whether the item may be added is decided by a callback supplied at creation.
 */
using System;
using System.Linq;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Products;
using BlEditableIncentiveProduct = Ixritec.BusinessLayer.BookingSheets.Order.EditableIncentiveProduct;
using BlProduct = Ixritec.BusinessLayer.Products.Product;
using BlProductPackage = Ixritec.BusinessLayer.Products.ProductPackage;
using BlProductPackageCollection = Ixritec.BusinessLayer.Products.ProductPackageCollection;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public class EditableIncentiveProduct : IProductBasketItem
    {
        private readonly BlEditableIncentiveProduct _editableIncentiveProduct;
        /// <summary>
        /// Called on every read of CanAddToBasket, so the answer reflects state at read time, not
        /// at creation.
        /// </summary>
        private readonly Func<bool> _canAddToBasket;
        private Product _product;
        private ProductPackage _unit;

        private EditableIncentiveProduct(BlEditableIncentiveProduct editableIncentiveProduct, Func<bool> canAddToBasket)
        {
            _editableIncentiveProduct = editableIncentiveProduct;
            _canAddToBasket = canAddToBasket;
        }


        public Product Product => _product;

        /// <summary>
        /// Example: Quantity 2.5 with a unit gives 2.5; Quantity 0 or -1, or no unit, gives null.
        /// </summary>
        public decimal? ProductBasketItemQuantity =>
            Unit == null || Quantity <= 0
                ? (decimal?)null
                : Quantity;

        /// <summary>
        /// Uses the same condition as ProductBasketItemQuantity, so quantity and package are both
        /// set or both null.
        /// </summary>
        public ProductPackage ProductBasketItemPackage =>
            Unit == null || Quantity <= 0
                ? null
                : Unit;

        public bool CanAddToBasket => _canAddToBasket();

        [MaxCountOfDigits(10), MaxCountOfDecimalPlaces(3), MaxAllowedPropertyValue(9999999.999)]
        public decimal Quantity
        {
            // Zero is stored as null and null reads back as 0, so setting 0 clears the line's
            // quantity.
            get => _editableIncentiveProduct.Quantity ?? 0m;
            set => _editableIncentiveProduct.Quantity = value != 0 ? value : (decimal?)null;
        }

        public ProductPackage Unit
        {
            get => _unit;
            set
            {
                // The unit cannot be cleared here; only Create can leave it null, when no package
                // was found.
                if (value == null)
                    throw new InvalidOperationException("Can not set empty unit!");
                _unit = value;
                // Keeps the wrapper's unit and the wrapped line's package pointing at the same
                // package.
                _editableIncentiveProduct.Unit = value.BlProductPackage;
            }
        }

        public string ProductName => _editableIncentiveProduct.ProductName;

        public string ProductLongName => _editableIncentiveProduct.ProductLongName;

        [SchedulerInvocationRequired]
        internal static EditableIncentiveProduct Create(
            BlEditableIncentiveProduct editableIncentiveProduct,
            Func<bool> canAddToBasket)
        {
            // With no stored unit, the product's first package is used and written back to the
            // wrapped line. If the product or its packages are missing, the unit stays null.
            ProductPackage unit = editableIncentiveProduct.Unit != null
                ? new ProductPackage(editableIncentiveProduct.Unit)
                : GetFirstUnitFromAllProductPackages(editableIncentiveProduct);
            // Only a derived unit is written back, so an already stored unit is never replaced.
            if (editableIncentiveProduct.Unit == null && unit != null)
                editableIncentiveProduct.Unit = unit.BlProductPackage;

            // Fields are set by initializer because the constructor is private and takes only the
            // line and callback.
            return new EditableIncentiveProduct(editableIncentiveProduct, canAddToBasket)
            {
                _product = editableIncentiveProduct.Product != null ? new Product(editableIncentiveProduct.Product) : null,
                _unit = unit
            };
        }

        private static ProductPackage GetFirstUnitFromAllProductPackages(BlEditableIncentiveProduct editableIncentiveProduct)
        {
            ProductPackage unit = null;
            BlProduct blProduct = editableIncentiveProduct.Product;
            if (blProduct != null)
            {
                BlProductPackageCollection packages = blProduct.GetAllPackages();
                // Items are loaded before FirstOrDefault reads the first package; an empty
                // collection leaves the unit null.
                packages.LoadItems();
                BlProductPackage firstPackage = packages.FirstOrDefault();
                if (firstPackage != null)
                    unit = new ProductPackage(firstPackage);
            }

            return unit;
        }
    }
}
