/*
 * Wraps one product as a warehouse load entry and keeps a per-package quantity in step with an
 * item in a shared editable load item collection. Create builds the object, runs base
 * initialization and seeds the per-package quantity from the existing item's base quantity divided
 * by the default package size. Setting QuantityToLoadInCurrentPackage and changing the package
 * both end in UpdateQuantityToLoad. That method multiplies by the current package size and then
 * adds, removes or updates the collection item. IsToLoadChanged fires when the item appears or
 * disappears, and QuantityToLoadChanged whenever the stored base quantity changes.
 */
using System;
using System.Reflection;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Warehouses.Data;
using BlProducts = Ixritec.BusinessLayer.Products;
using BlWarehouses = Ixritec.BusinessLayer.Warehouses;

namespace Ixritec.ApplicationLayer.Warehouses
{
    public class LoadProduct : WarehouseProduct
    {
        /// <summary>
        /// Shared with the list presenter; UpdateQuantityToLoad adds this product's item to it and
        /// removes the item from it.
        /// </summary>
        private readonly BlProducts.Product _product;
        private readonly BlWarehouses.ProductAvailability _productAvailability;
        private readonly BlWarehouses.EditableLoadItemCollection _editableLoadItemCollection;

        /// <summary>
        /// Null while nothing is to be loaded; replaced when an item is added and set back to null
        /// when the item is removed.
        /// </summary>
        private BlWarehouses.EditableLoadItem _editableLoadItem;

        /// <summary>
        /// Quantity counted in the currently selected package; the load item holds this value times
        /// that package's Qty.
        /// </summary>
        private decimal _quantityToLoadInCurrentPackage;

        /// <summary>
        /// Private, so instances come from Create, which also runs InitializeBase.
        /// </summary>
        private LoadProduct(BlProducts.Product product, BlWarehouses.EditableLoadItem editableLoadItem, BlWarehouses.ProductAvailability productAvailability,
            BlWarehouses.EditableLoadItemCollection editableLoadItemCollection)
        {
            _product = product;
            _editableLoadItem = editableLoadItem;
            _productAvailability = productAvailability;
            _editableLoadItemCollection = editableLoadItemCollection;
        }

        public event EventHandler IsToLoadChanged;

        public event EventHandler QuantityToLoadChanged;

        /// <summary>
        /// True only when an item exists and its quantity has a value above zero; a null item or a
        /// null quantity reads as false.
        /// </summary>
        public bool IsToLoad
        {
            get
            {
                bool result = false;
                if (_editableLoadItem != null)
                {
                    if (_editableLoadItem.Quantity.HasValue)
                    {
                        result = _editableLoadItem.Quantity.Value > 0;
                    }
                }

                return result;
            }
        }

        public override WarehouseProductType Type
        {
            get { return WarehouseProductType.Load; }
        }

        /// <summary>
        /// Available stock converted into default packages, e.g. availability 24 with a default
        /// package Qty of 6 gives 4. Throws when there is no default package, and returns 0 when
        /// availability is missing or the Qty is 0, so it never divides by zero.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal OriginalQuantitInDefaultPackage
        {
            get
            {
                decimal result = 0;

                if (DefaultPackage == null)
                {
                    throw new InvalidOperationException("No product packages are available");
                }

                if ((_productAvailability != null) && (DefaultPackage.BlProductPackage.Qty != 0))
                {
                    result = (_productAvailability.Quantity / DefaultPackage.BlProductPackage.Qty);
                }

                return result;
            }
        }

        /// <summary>
        /// Same conversion as above, but it uses the selected package and throws
        /// NullReferenceException when no package is selected.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal OriginalQuantitInCurrentPackage
        {
            get
            {
                decimal result = 0;
                if (Package == null)
                {
                    throw new NullReferenceException("Product package");
                }

                if ((_productAvailability != null) && (Package.BlProductPackage.Qty != 0))
                {
                    result = (_productAvailability.Quantity / Package.BlProductPackage.Qty);
                }

                return result;
            }
        }

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal QuantityToLoadInCurrentPackage
        {
            get
            {
                return _quantityToLoadInCurrentPackage;
            }
            set
            {
                // The upper bound is read from this property's own MaxAllowedPropertyValue
                // attribute, so the check and the declared limit are one value.
                MaxAllowedPropertyValueAttribute maxAllowedPropertyValueAttribute =
                    typeof(LoadProduct).GetRuntimeProperty(nameof(QuantityToLoadInCurrentPackage))
                        .GetCustomAttribute<MaxAllowedPropertyValueAttribute>(false);

                // Negative values are refused as well, so no negative amount is stored.
                if (value >= 0 && value <= maxAllowedPropertyValueAttribute.MaxAllowedValue)
                {
                    // The field is stored first because UpdateQuantityToLoad reads it to compute
                    // the new base quantity.
                    _quantityToLoadInCurrentPackage = value;
                    UpdateQuantityToLoad();
                }
                else
                {
                    // An out-of-range value leaves both the field and the load item unchanged.
                    throw new ArgumentOutOfRangeException(nameof(QuantityToLoadInCurrentPackage));
                }
            }
        }

        /// <summary>
        /// Converts the item's base quantity back into default packages, e.g. 30 units with a
        /// default Qty of 10 gives 3. The result is 0 when there is no item, no quantity or a Qty
        /// of 0.
        /// </summary>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        public decimal QuantityToLoadInDefaultPackage
        {
            get
            {
                decimal result = 0;
                if (DefaultPackage == null)
                {
                    throw new InvalidOperationException("No product packages are available");
                }
                if (_editableLoadItem != null)
                {
                    if (_editableLoadItem.Quantity.HasValue && (DefaultPackage.BlProductPackage.Qty != 0))
                    {
                        result = (_editableLoadItem.Quantity.Value / DefaultPackage.BlProductPackage.Qty);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Seeds the per-package quantity by writing the field directly instead of using the
        /// setter. As a result, no item is added or changed and no events fire while the object is
        /// built.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static LoadProduct Create(BlProducts.Product product, BlWarehouses.EditableLoadItem editableLoadItem, BlWarehouses.ProductAvailability productAvailability,
             BlWarehouses.EditableLoadItemCollection editableLoadItemCollection)
        {
            LoadProduct result = new LoadProduct(product, editableLoadItem, productAvailability, editableLoadItemCollection);

            // Called before DefaultPackage is read below.
            result.InitializeBase(product);
            if ((result.DefaultPackage != null) && (editableLoadItem != null))
            {
                if (editableLoadItem.Quantity.HasValue && (result.DefaultPackage.BlProductPackage.Qty != 0))
                {
                    result._quantityToLoadInCurrentPackage = editableLoadItem.Quantity.Value / result.DefaultPackage.BlProductPackage.Qty;
                }

            }

            return result;
        }

        /// <summary>
        /// Keeps the per-package count and recomputes the base amount: 2 packages switched from Qty
        /// 6 to Qty 12 change the item from 12 to 24 units.
        /// </summary>
        protected override void AfterPackageChanged()
        {
            UpdateQuantityToLoad();
        }

        private void UpdateQuantityToLoad()
        {
            if (Package == null)
            {
                throw new NullReferenceException("Product package");
            }

            // A missing item counts as 0, which is what tells the add case apart from the update
            // case below.
            var oldQuantityToLoad = GetOldQuantityToLoad();

            var quantityToLoad = (decimal)Package.BlProductPackage.Qty * _quantityToLoadInCurrentPackage;

            // From 0 to a positive amount: a new item for this product joins the shared
            // collection, and both events fire because IsToLoad turns true.
            if ((oldQuantityToLoad == 0) && (quantityToLoad > 0))
            {
                _editableLoadItem = _editableLoadItemCollection.AddLoadItem(_product);
                _editableLoadItem.Quantity = quantityToLoad;

                RaiseIsToLoadChangedEvent();
                RaiseQuantityToLoadChangedEvent();
            }
            else if ((oldQuantityToLoad > 0) && (quantityToLoad == 0))
            {
                // From a positive amount to 0: the item is removed and the reference is dropped,
                // so IsToLoad reads false.
                _editableLoadItemCollection.RemoveLoadItem(_editableLoadItem);
                _editableLoadItem = null;

                RaiseIsToLoadChangedEvent();
                RaiseQuantityToLoadChangedEvent();
            }
            else if (oldQuantityToLoad != quantityToLoad)
            {
                // Both amounts are positive but differ, so only the existing item changes and only
                // the quantity event fires. Equal amounts raise nothing.
                _editableLoadItem.Quantity = quantityToLoad;
                RaiseQuantityToLoadChangedEvent();
            }
        }

        private decimal GetOldQuantityToLoad()
        {
            decimal result = 0;
            if (_editableLoadItem != null)
            {
                if (_editableLoadItem.Quantity.HasValue)
                {
                    result = _editableLoadItem.Quantity.Value;
                }
            }

            return result;
        }

        private void RaiseIsToLoadChangedEvent()
        {
            // Skips the call when no handler is attached.
            if (IsToLoadChanged != null)
            {
                IsToLoadChanged(this, EventArgs.Empty);
            }
        }

        private void RaiseQuantityToLoadChangedEvent()
        {
            if (QuantityToLoadChanged != null)
            {
                QuantityToLoadChanged(this, EventArgs.Empty);
            }
        }
    }
}
