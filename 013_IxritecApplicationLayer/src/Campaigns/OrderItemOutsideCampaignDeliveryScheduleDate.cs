/*
 * Holds a delivery date chosen for a campaign condition product and checks it against the order
 * draft. ValidateAsync passes Date, which may be null, together with the condition product's
 * quantity to the order-level delivery schedule validation. GetCustomerDeliveryDaysAsync returns
 * the customer's delivery weekdays for the same draft.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public class OrderItemOutsideCampaignDeliveryScheduleDate
    {
        readonly EditableOrderDraft _editableOrderDraft;
        readonly EditableCampaignConditionProduct _editableCampaignConditionProduct;

        internal OrderItemOutsideCampaignDeliveryScheduleDate(EditableOrderDraft editableOrderDraft, EditableCampaignConditionProduct editableCampaignConditionProduct)
        {
            _editableOrderDraft = editableOrderDraft;
            _editableCampaignConditionProduct = editableCampaignConditionProduct;
        }

        /// <summary>
        /// Not checked when set; only ValidateAsync examines it.
        /// </summary>
        public DateTime? Date { get; set; }

        public async Task<DeliveryScheduleValidation> ValidateAsync()
        {
            return await EditableDeliverySchedule.ValidateAsync(_editableOrderDraft, Date, _editableCampaignConditionProduct.Quantity);
        }

        public async Task<List<DayOfWeek>> GetCustomerDeliveryDaysAsync()
        {
            return await EditableDeliveryScheduleListPresenter.GetCustomerDeliveryDaysAsync(_editableOrderDraft);
        }
    }
}
