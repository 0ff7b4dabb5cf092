/*
 * Represents one editable delivery schedule line of an order item outside a campaign, or the whole
 * item when it has no schedules. The constructor fixes Unit, the business schedule and
 * QuantityOutsideCampaign, and seeds the editable Quantity and DeliveryDate from them. Validation
 * runs the order-level delivery schedule check only while the parent is active. The move-quantity
 * queries pass the current Quantity and the fixed QuantityOutsideCampaign to the shared
 * repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class OrderItemOutsideCampaignDeliveryScheduleItem
    {
        readonly OrderItemOutsideCampaign _orderItemOutsideCampaign;
        readonly EditableOrderDraft _editableOrderDraft;
        readonly EditableCampaignConditionProduct _editableCampaignConditionProduct;
        readonly EditableOrderItem _editableOrderItem;

        readonly OrderItemOutsideCampaignRepository _orderItemOutsideCampaignRepository;

        decimal? _quantity;

        internal OrderItemOutsideCampaignDeliveryScheduleItem(OrderItemOutsideCampaign orderItemOutsideCampaign, EditableOrderDraft editableOrderDraft, EditableCampaignConditionProduct editableCampaignConditionProduct,
            EditableOrderItem editableOrderItem, Ixritec.BusinessLayer.Documents.Orders.EditableDeliverySchedule deliverySchedule, ProductPackage unit, OrderItemOutsideCampaignRepository orderItemOutsideCampaignRepository, decimal defaultQty)
        {
            _orderItemOutsideCampaign = orderItemOutsideCampaign;
            _editableOrderDraft = editableOrderDraft;
            _editableCampaignConditionProduct = editableCampaignConditionProduct;
            _editableOrderItem = editableOrderItem;

            BlDeliverySchedule = deliverySchedule;
            _orderItemOutsideCampaignRepository = orderItemOutsideCampaignRepository;
            Unit = unit;

            DeliveryDate = BlDeliverySchedule?.DeliveryDate;
            // Goes through the setter, so a defaultQty above the attribute limit throws here
            // during construction.
            Quantity = defaultQty;
            QuantityOutsideCampaign = defaultQty;
        }

        /// <summary>
        /// Taken from the campaign condition product. The repository uses it to decide whether
        /// converted results are floored.
        /// </summary>
        public bool IsFractionalQuantity
        {
            get
            {
                return _editableCampaignConditionProduct.IsWithFractionalQuantity;
            }
        }

        /// <summary>
        /// The starting quantity, kept fixed. GetMoveQuantityFromOutsideCampaignAsync caps its
        /// result at this value.
        /// </summary>
        public decimal QuantityOutsideCampaign { get; }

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
                // The limit is read through reflection from the MaxAllowedPropertyValue attribute,
                // so changing the attribute changes the check. Null is always accepted. Removing
                // the attribute would make this read throw a NullReferenceException.
                if (value == null || value <= ((MaxAllowedPropertyValueAttribute)typeof(OrderItemOutsideCampaignDeliveryScheduleItem).
                    GetRuntimeProperty(nameof(Quantity)).GetCustomAttributes(typeof(MaxAllowedPropertyValueAttribute), false).FirstOrDefault()).MaxAllowedValue)
                {
                    _quantity = value;
                    return;
                }

                throw new ArgumentOutOfRangeException(nameof(Quantity));
            }
        }

        public ProductPackage Unit { get; }

        /// <summary>
        /// Copied from the business schedule only at construction, and null when there is none. The
        /// parent's ApplyAsync reads only Quantity and BlDeliverySchedule.
        /// </summary>
        public DateTime? DeliveryDate { get; set; }

        /// <summary>
        /// Null for the item that stands for the whole order item quantity.
        /// </summary>
        internal Ixritec.BusinessLayer.Documents.Orders.EditableDeliverySchedule BlDeliverySchedule { get; }

        public async Task<List<DayOfWeek>> GetCustomerDeliveryDaysAsync()
        {
            return await EditableDeliveryScheduleListPresenter.GetCustomerDeliveryDaysAsync(_editableOrderDraft);
        }

        public async Task<DeliveryScheduleValidation> ValidateAsync()
        {
            // An inactive parent returns an empty validation, that is, one with no failures.
            if (_orderItemOutsideCampaign.IsActive)
            {
                return await Ixritec.ApplicationLayer.Documents.Orders.EditableDeliverySchedule.ValidateAsync(_editableOrderDraft, DeliveryDate, Quantity);
            }
            else
            {
                return new DeliveryScheduleValidation(new List<DeliveryScheduleValidationFailure>());
            }
        }

        public async Task<decimal> GetMoveQuantityFromOutsideCampaignAsync()
        {
            return await _orderItemOutsideCampaignRepository.GetMoveQuantityFromOutsideCampaignAsync(Quantity, QuantityOutsideCampaign, IsFractionalQuantity, Unit, _editableOrderItem);
        }

        public async Task<decimal?> GetQuantityMissToFullQuantityFromOutsideCampaignAsync()
        {
            return await _orderItemOutsideCampaignRepository.GetQuantityMissToFullQuantityFromOutsideCampaignAsync(Quantity, QuantityOutsideCampaign, IsFractionalQuantity, Unit, _editableOrderItem);
        }

        public async Task<bool> ShowMoveQuantityInfoAsync()
        {
            return await _orderItemOutsideCampaignRepository.ShowMoveQuantityInfoAsync(Quantity, Unit, _editableOrderItem);
        }
    }
}
