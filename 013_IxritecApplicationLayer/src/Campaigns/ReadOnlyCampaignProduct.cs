/*
 * Read-only view of one campaign product already present in an order, built by
 * ReadOnlyCampaignProductGroup from a matching order item. Value, quantity and unit are read from
 * that business-layer item. Quantity and unit are cached on first read and can be overridden
 * through internal setters. It mirrors ReadOnlyCampaignConditionProduct but has no
 * minimal-quantity conversions.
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
    public class ReadOnlyCampaignProduct : CampaignOrderProduct
    {
        /// <summary>
        /// Null acts as "not cached": a null value is re-read from the item on the next access, so
        /// only non-null overrides persist.
        /// </summary>
        private decimal? _quantity;
        private ProductPackage _productPackage;
        
        /// <summary>
        /// ValueWithoutVAT, Quantity and GetUnitAsync each check this for null before reading it.
        /// </summary>
        internal EditableOrderItem EditableOrderItem;
        
        internal ReadOnlyCampaignProduct(EditableOrderItem editableOrderItem, EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignProductGroup campaignProductGroup, BusinessLayer.Campaigns.CampaignProduct campaignProduct) : base(
            editableOrderDraft, campaignProductGroup, campaignProduct)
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
        
        /// <inheritdoc cref="CampaignProduct.Quantity"/>
        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9999999.999)]
        public decimal? Quantity
        {
            get
            {
                // For example, an item quantity of 12 is cached on first read and returned from
                // then on. If 5 was set internally, 5 is returned instead.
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
            // The unit is built only once. When the item or its unit is missing, the cache stays
            // null and each call schedules the lookup again.
            if (_productPackage == null)
            {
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
        /// Pre-set unit that GetUnitAsync returns without reading the order item.
        /// </summary>
        internal void SetProductPackage(ProductPackage productPackage)
        {
            _productPackage = productPackage;
        }
    }
}
