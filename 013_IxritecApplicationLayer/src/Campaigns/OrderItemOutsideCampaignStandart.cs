/*
 * Handles the part of a campaign order item outside the campaign when no delivery schedules are
 * used, with a single editable Quantity. ApplyAsync converts that quantity from Unit's package
 * into the order item's unit and subtracts it from the business order item. The move-quantity
 * queries delegate to the repository exposed by the base class, passing the current Quantity and
 * QuantityOutsideCampaign.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class OrderItemOutsideCampaignStandart : OrderItemOutsideCampaign
    {
        readonly EditableOrderItem _editableOrderItem;

        decimal? _quantity;

        internal OrderItemOutsideCampaignStandart(EditableCampaignConditionProduct editableCampaignConditionProduct,
            EditableOrderItem editableOrderItem, ProductPackage unit, bool defaultIsActive, decimal? defaultQuantity)
            : base(editableCampaignConditionProduct, editableOrderItem, unit, defaultIsActive)
        {
            _editableOrderItem = editableOrderItem;
            // Stored straight into the field, bypassing the setter's upper-limit check.
            _quantity = defaultQuantity;
        }

        public override bool IsDeliveryScheduleMode
        {
            get
            {
                return false;
            }
        }

        [MaxCountOfDigits(10)]
        [MaxCountOfDecimalPlaces(3)]
        [MaxAllowedPropertyValue(9.999999999E06)]
        public decimal? Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                // Reads the limit from the MaxAllowedPropertyValue attribute above through
                // reflection. Null is accepted, and larger values throw
                // ArgumentOutOfRangeException.
                if (value == null || value <= ((MaxAllowedPropertyValueAttribute)typeof(OrderItemOutsideCampaignStandart).
                    GetRuntimeProperty(nameof(Quantity)).GetCustomAttributes(typeof(MaxAllowedPropertyValueAttribute), false).FirstOrDefault()).MaxAllowedValue)
                {
                    _quantity = value;
                    return;
                }

                throw new ArgumentOutOfRangeException(nameof(Quantity));
            }
        }

        internal override async Task ApplyAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // A null Quantity leaves the order item unchanged.
                if (this.Quantity != null)
                {
                    var quantity = OrderItemListOutsideCampaignPresenter.GetRecalculateFromUnitToUnit(this.Quantity.Value, this.Unit.BlProductPackage, _editableOrderItem.Unit);

                    // Non-fractional products drop the remainder before the subtraction.
                    if (!this.IsFractionalQuantity)
                        quantity = Math.Floor(quantity);

                    // Example: an order item of 10 and a converted 3.7 for a non-fractional
                    // product becomes 3, leaving 7. A converted 12 sets the order item to 0
                    // instead of a negative quantity.
                    if (_editableOrderItem.Quantity - quantity > 0)
                    {
                        _editableOrderItem.Quantity -= quantity;
                    }
                    else
                    {
                        _editableOrderItem.Quantity = 0;
                    }
                }
            });
        }

        public async Task<decimal> GetMoveQuantityFromOutsideCampaignAsync()
        {
            // Unlike the delivery schedule items, this uses the repository provided by the base
            // class.
            return await this.OrderItemOutsideCampaignRepository.GetMoveQuantityFromOutsideCampaignAsync(Quantity, QuantityOutsideCampaign, IsFractionalQuantity, Unit, _editableOrderItem);
        }

        public async Task<decimal?> GetQuantityMissToFullQuantityFromOutsideCampaignAsync()
        {
            return await this.OrderItemOutsideCampaignRepository.GetQuantityMissToFullQuantityFromOutsideCampaignAsync(Quantity, QuantityOutsideCampaign, IsFractionalQuantity, Unit, _editableOrderItem);
        }

        public async Task<bool> ShowMoveQuantityInfoAsync()
        {
            return await this.OrderItemOutsideCampaignRepository.ShowMoveQuantityInfoAsync(Quantity, Unit, _editableOrderItem);
        }
    }
}
