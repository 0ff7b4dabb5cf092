/*
 * Read-only view of one campaign condition product already in an order, backed by the matching
 * business-layer order item. Quantity and unit are taken lazily from that item and cached in
 * fields, and internal setters let assembly code override them. For multiplied campaigns, two
 * async methods convert between the campaign's minimal-quantity unit and the order item's unit on
 * the custom scheduler. The minimum is rounded up and the ordered amount rounded down, both to
 * three decimals. The minimal-quantity conversion uses the cached unit, so it returns null unless
 * GetUnitAsync or SetProductPackage has filled that cache first.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;
using ProductPackage = Ixritec.ApplicationLayer.Products.ProductPackage;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class ReadOnlyCampaignConditionProduct : CampaignOrderConditionProduct
    {
        /// <summary>
        /// Caches that are refilled on the next read whenever they are null, so setting null does
        /// not stick while an order item exists.
        /// </summary>
        private decimal? _quantity;	private ProductPackage _productPackage;
        
        /// <summary>
        /// May be null; each member here that reads it checks for null first.
        /// </summary>
        internal EditableOrderItem EditableOrderItem;
        
        internal ReadOnlyCampaignConditionProduct(EditableOrderItem editableOrderItem,
            EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignConditionProduct campaignConditionProduct, string unitName, CampaignType campaignType) : base(
            editableOrderDraft, campaignConditionProduct, unitName, campaignType)
        {
            EditableOrderItem = editableOrderItem;
        }
        
        /// <summary>
        /// Gets an indication whether the promotion can be applied without any additional actions from the user.
        /// </summary>
        public override bool IsReadOnly => true;
        
        /// <summary>
        /// The value of the product without VAT. If <code>EditableOrderItem == null</code> then <code>ValueWithoutVAT</code> will be <code>null</code>.
        /// </summary>
        public decimal? ValueWithoutVAT => EditableOrderItem?.ValueWithoutVAT;
        
        /// <inheritdoc cref="CampaignConditionProduct.Quantity"/>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal? Quantity
        {
            get
            {
                // The cache is refilled only while null, so an item quantity of null is re-read on
                // every access.
                if (_quantity == null)
                {
                    _quantity = EditableOrderItem?.Quantity;
                }
                
                return _quantity;	
            }
            internal set
            {
                _quantity = value;
            }
        }
        
        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <returns>The unit or <code>null</code> if <code>EditableOrderItem == null</code> or <code>EditableOrderItem.Unit == null</code>.</returns>
        public async Task<ProductPackage> GetUnitAsync()
        {
            if (_productPackage == null)
            {
                // When no item or unit exists the cache stays null, so each later call schedules
                // the lookup again.
                await CustomTaskScheduler.Schedule(() =>
                {
                    _productPackage = EditableOrderItem != null && EditableOrderItem.Unit != null
                        ? new ProductPackage(EditableOrderItem.Unit)
                        : null;
                });
            }
            
            return _productPackage;
        }
        
        /// <summary>
        /// Gets minimal quantity by unit using in campaign. If the campaign is not multiple do not coverted.
        /// </summary>
        /// <returns></returns>
        public async Task<decimal?> GetMinimalQuantityByUnitAsync()
        {
            decimal? result = null;
            
            // Non-multiplied campaigns skip the conversion and return null.
            if (IsMultiplicatedCampaign())
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Packages of the campaign's product, loaded only if they are not already
                    // loaded.
                    ProductPackageCollection blProductPackages = BlProduct.GetAllPackages();
                    if (!blProductPackages.IsLoaded)
                    {
                        blProductPackages.LoadItems();
                    }
                    
                    // Picks the package named UnitNameForMinimalQuantity; with no such package the
                    // result is null.
                    var productPackage =
                        blProductPackages.FirstOrDefault(x => x.Name == UnitNameForMinimalQuantity);
                    
                    // Converts MinimalQuantity from the named package into the cached unit as
                    // minimum × named Qty ÷ cached Qty. For example, a minimum of 2 with a named
                    // package Qty of 6 and a cached unit Qty of 4 gives 2 × 6 ÷ 4 = 3. The result
                    // is null if no unit has been cached.
                    result = _productPackage != null && productPackage != null && MinimalQuantity != null
                        ? 1.000M * MinimalQuantity * (decimal)productPackage.Qty
                                 / (decimal)_productPackage.Qty * 1.000M
                        : (decimal?)null;
                    // Rounds up to three decimals, so the minimum is never understated; 2.3331
                    // becomes 2.334.
                    result = result != null
                        ? Math.Ceiling(result.Value * 1000) / 1000
                        : result;
                });
            }
            
            return result;
        }
        
        /// <summary>
        /// Gets quantity by unit using in order for minimal quantity.
        /// If the campaign is not multiple do not coverted.
        /// </summary>
        /// <returns></returns>
        public async Task<decimal?> GetQuantityByUnitForMinimalQuantityAsync()
        {
            decimal? result = null;
            
            if (IsMultiplicatedCampaign())
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Without an order item the result stays null rather than zero.
                    if (EditableOrderItem != null)
                    {
                        ProductPackageCollection blProductPackages = EditableOrderItem.Product.GetAllPackages();
                        if (!blProductPackages.IsLoaded)
                        {
                            blProductPackages.LoadItems();
                        }
                        
                        var productPackage =
                            blProductPackages.FirstOrDefault(x => x.Name == UnitNameForMinimalQuantity);
                        
                        // Converts the ordered quantity into the named package as quantity × item
                        // unit Qty ÷ named Qty. For example, 5 units of Qty 4 against a named Qty
                        // of 6 gives 20 ÷ 6 = 3.3333…. A missing unit or package yields 0.
                        result = EditableOrderItem.Unit != null && productPackage != null
                            ? EditableOrderItem.Quantity * (decimal)EditableOrderItem.Unit.Qty / (decimal)productPackage.Qty
                            : 0M;
                        // Rounds down to three decimals, the opposite direction to
                        // GetMinimalQuantityByUnitAsync, so 3.3333… becomes 3.333.
                        result = Math.Floor((result ?? 0M) * 1000) / 1000;
                    }
                });
            }
            
            return result;
        }
        
        /// <summary>
        /// Lets assembly code supply the unit directly; GetUnitAsync then returns it, and
        /// GetMinimalQuantityByUnitAsync uses it as the target unit.
        /// </summary>
        internal void SetProductPackage(ProductPackage productPackage)
        {
            _productPackage = productPackage;
        }
    }
}
