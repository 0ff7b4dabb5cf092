/*
 * Models one product row in an unload editor: how much stock is available and how much the user
 * wants to unload. The amount is entered in the row's currently selected package but stored on an
 * editable unload item in base units. Setting QuantityToUnloadInCurrentPackage or changing the
 * package both run UpdateQuantityToUnload, which multiplies by the package's unit count and then
 * adds, updates or removes the item in the shared EditableUnloadItemCollection. After each change
 * it recomputes whether the request exceeds the available quantity and raises change events so
 * listeners such as a list presenter can react.
 */
using System;
using System.Reflection;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Warehouses.Data;
using Product = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.Warehouses
{
    public class UnloadProduct : WarehouseProduct
    {
        private readonly Product _product;
        private readonly BusinessLayer.Warehouses.ProductAvailability _productAvailability;
        private readonly BusinessLayer.Warehouses.EditableUnloadItemCollection _editableUnloadItemCollection;
        /// <summary>
        /// Null while nothing is being unloaded; a new item is taken when a quantity first becomes
        /// positive, and the field is cleared when the quantity returns to zero.
        /// </summary>
        private BusinessLayer.Warehouses.EditableUnloadItem _editableUnloadItem;
        /// <summary>
        /// Quantity entered in units of the current package; written by the setter, by Create and
        /// by the clamping method.
        /// </summary>
        private decimal _quantityToUnloadInCurrentPackage;
        /// <summary>
        /// Cached result of comparing the item's base-unit quantity with the available quantity;
        /// the event is raised only when it flips.
        /// </summary>
        private bool _isOverQuantity;

        public event EventHandler IsToUnloadChanged;
        public event EventHandler IsOverQuantityChanged;
        public event EventHandler QuantityToUnloadChanged;

        private UnloadProduct(Product product, BusinessLayer.Warehouses.EditableUnloadItem editableUnloadItem, BusinessLayer.Warehouses.ProductAvailability productAvailability, BusinessLayer.Warehouses.EditableUnloadItemCollection editableUnloadItemCollection)
        {
            _product = product;
            _editableUnloadItem = editableUnloadItem;
            _productAvailability = productAvailability;
            _editableUnloadItemCollection = editableUnloadItemCollection;
        }

        /// <summary>
        /// True only when an item exists and holds a quantity above zero.
        /// </summary>
        public bool IsToUnload
        {
            get
            {
                bool result = false;

                if (_editableUnloadItem != null)
                {
                    if (_editableUnloadItem.Quantity.HasValue)
                    {
                        result = _editableUnloadItem.Quantity.Value > 0;
                    }
                }

                return result;
            }
        }

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal OriginalQuantitInDefaultPackage
        {
            get
            {
                // Throws when the product has no default package; a package of zero units gives 0
                // instead of dividing.
                if (DefaultPackage == null)
                {
                    throw new InvalidOperationException("No product packages are available");
                }

                decimal quantity = 0;
                if (DefaultPackage.BlProductPackage.Qty != 0)
                {
                    // Unrounded: 25 available in packages of 12 gives 2.0833...
                    quantity = _productAvailability.Quantity / DefaultPackage.BlProductPackage.Qty;
                }

                return quantity;
            }
        }

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal OriginalQuantitInCurrentPackage
        {
            get
            {
                decimal quantity = 0;
                // Unlike the default-package variant, a missing package throws
                // NullReferenceException, while a missing availability gives 0.
                if (Package == null) 
                {
                    throw new NullReferenceException("Product package");
                }
                if (_productAvailability != null && Package.BlProductPackage.Qty != 0)
                {
                    quantity = _productAvailability.Quantity / Package.BlProductPackage.Qty;
                }

                return quantity;
            }
        }

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal QuantityToUnloadInCurrentPackage
        {
            get => _quantityToUnloadInCurrentPackage;
            set
            {
                 // The upper bound is read by reflection from this property's own
                 // MaxAllowedPropertyValue attribute on every set, so the accepted range is 0 to
                 // 9999999.999 inclusive.
                 if(value >= 0 && value <= typeof(UnloadProduct).GetRuntimeProperty("QuantityToUnloadInCurrentPackage").GetCustomAttribute<MaxAllowedPropertyValueAttribute>(false).MaxAllowedValue)
                {
                    _quantityToUnloadInCurrentPackage = value;
                    UpdateQuantityToUnload();
                }
                else
                {
                    // A rejected value leaves the stored quantity and the unload item untouched.
                    throw new ArgumentOutOfRangeException(nameof(QuantityToUnloadInCurrentPackage));
                }
            }
        }

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal QuantityToUnloadInDefaultPackage
        {
            get
            {
                decimal quantity = 0;

                if (DefaultPackage == null)
                {
                    throw new InvalidOperationException("No product packages are available");
                }

                if (_editableUnloadItem != null)
                {
                    // Converts the item's base-unit quantity back into default packages; the
                    // result is 0 when there is no item, no quantity or a zero-unit package.
                    if (_editableUnloadItem.Quantity.HasValue && DefaultPackage.BlProductPackage.Qty != 0)
                    {
                        quantity = _editableUnloadItem.Quantity.Value / DefaultPackage.BlProductPackage.Qty;
                    }
                }

                return quantity;
            }
        }

        public bool IsOverQuantity => _isOverQuantity;

        public override WarehouseProductType Type => WarehouseProductType.Unload;

        [SchedulerInvocationRequired]
        internal static UnloadProduct Create(Product product, BusinessLayer.Warehouses.EditableUnloadItem editableUnloadItem, BusinessLayer.Warehouses.ProductAvailability productAvailability, BusinessLayer.Warehouses.EditableUnloadItemCollection editableUnloadItemCollection)
        {
            var unloadProduct = new UnloadProduct(product, editableUnloadItem, productAvailability, editableUnloadItemCollection);
            // InitializeBase must come first because DefaultPackage is read right after it.
            unloadProduct.InitializeBase(product);
            if (unloadProduct.DefaultPackage != null && editableUnloadItem != null)
            {
                if (editableUnloadItem.Quantity.HasValue && unloadProduct.DefaultPackage.BlProductPackage.Qty != 0)
                {
                    // The initial entered quantity is expressed in default packages: an item of 24
                    // units with a default package of 12 starts the row at 2.
                    unloadProduct._quantityToUnloadInCurrentPackage = editableUnloadItem.Quantity.Value / unloadProduct.DefaultPackage.BlProductPackage.Qty;     
                }   
            }

            // Compares base units with the available quantity; no event is raised because no one
            // can have subscribed to a row that is still being built.
            unloadProduct._isOverQuantity = editableUnloadItem?.Quantity != null && editableUnloadItem.Quantity.Value > productAvailability.Quantity;
            return unloadProduct;
        }

        internal void SetQuantityToAvailableQuantityOfStockIfNeeded()
        {
            // Clamps an over-large request to exactly the available stock: with 12 available and a
            // package of 6 units, the entered quantity becomes 2 and the item becomes 12. The
            // fields are written directly instead of through the setter, so the item is neither
            // added nor removed and only the two events fire.
            if (IsOverQuantity)
            {
                _quantityToUnloadInCurrentPackage = _productAvailability.Quantity / Package.Qty;
                _editableUnloadItem.Quantity = _productAvailability.Quantity;
                RaiseQuantityToUnloadChangedEvent();
                _isOverQuantity = false;
                RaiseIsOverQuantityChangedEvent();
            }
        }
        
        protected override void AfterPackageChanged()
        {
            // A package change keeps the entered number and recomputes base units, so 3 packages
            // of 6 units (18) become 3 packages of 10 units (30).
            UpdateQuantityToUnload();
        }

        private void UpdateQuantityToUnload()
        {
            if (Package == null) 
            {
                throw new NullReferenceException("Product package");
            }
        
            // The item's old base-unit quantity is compared with the new one to choose between
            // adding, removing and updating.
            decimal originalQuantityToUnload = GetOldQuantityToUnload();
            decimal  quantityToUnload = Package.BlProductPackage.Qty * _quantityToUnloadInCurrentPackage;

            // Example: a package of 6 units and 2.5 entered give 15 units; with no earlier
            // quantity, a new item is added to the collection and both events fire.
            if (originalQuantityToUnload == 0 && quantityToUnload > 0)
            {
                _editableUnloadItem = _editableUnloadItemCollection.AddUnloadItem(_product);
                _editableUnloadItem.Quantity = quantityToUnload;
                RaiseIsToUnloadChangedEvent();
                RaiseQuantityToUnloadChangedEvent();
            }
            else if (originalQuantityToUnload > 0 && quantityToUnload == 0)
            {
                // Dropping to zero removes the item from the collection and forgets it, which
                // turns IsToUnload false.
                _editableUnloadItemCollection.RemoveUnloadItem(_editableUnloadItem);
                _editableUnloadItem = null;
                RaiseIsToUnloadChangedEvent();
                RaiseQuantityToUnloadChangedEvent();
            }
            else if(originalQuantityToUnload != quantityToUnload)
            {
                // Here both quantities are positive and differ, so only the quantity event fires;
                // equal values change nothing.
                _editableUnloadItem.Quantity = quantityToUnload;
                RaiseQuantityToUnloadChangedEvent();
            }

            // With 15 units requested and 12 available, the row becomes over quantity; the event
            // fires only when the flag actually changes.
            var isOverQuantity = _editableUnloadItem?.Quantity != null && _editableUnloadItem.Quantity.Value > _productAvailability.Quantity;
            if (isOverQuantity!= _isOverQuantity)
            {
                _isOverQuantity = isOverQuantity;
                RaiseIsOverQuantityChangedEvent();
            }
        }

        private decimal GetOldQuantityToUnload()
        {
            // Returns 0 when there is no item or it has no quantity.
            decimal quantity = 0;
            if (_editableUnloadItem != null)
            {
                if (_editableUnloadItem.Quantity.HasValue)
                {
                    quantity = _editableUnloadItem.Quantity.Value;
                }
            }

            return quantity;
        }

        private void RaiseIsToUnloadChangedEvent()
        {
            // Each raiser skips the call when no handler is attached.
            if (IsToUnloadChanged != null)
            {
                IsToUnloadChanged(this, EventArgs.Empty);
            }
        }
        private void RaiseQuantityToUnloadChangedEvent()
        {
            if (QuantityToUnloadChanged != null)
            {
                QuantityToUnloadChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseIsOverQuantityChangedEvent()
        {
            if (IsOverQuantityChanged != null)
            {
                IsOverQuantityChanged(this, EventArgs.Empty);
            }
        }
    }
}
