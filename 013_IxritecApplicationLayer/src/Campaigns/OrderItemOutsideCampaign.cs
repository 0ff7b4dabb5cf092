/*
 * Wraps one order line outside the campaign together with the condition product and the unit
 * currently chosen for display. Subclasses decide the delivery-schedule mode and how the item
 * applies itself. The list presenter creates the wrappers, pushes unit changes through
 * UnitChanged, and reads IsActive to choose which ones to validate and apply. Reads of the
 * underlying line run through CustomTaskScheduler.Schedule, and their results are captured in
 * locals.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using BlProductPackage = Ixritec.BusinessLayer.Products.ProductPackage;

namespace Ixritec.ApplicationLayer.Campaigns
{
    public abstract class OrderItemOutsideCampaign
    {
        private readonly EditableCampaignConditionProduct _editableCampaignConditionProduct;
        private readonly EditableOrderItem _editableOrderItem;
        private ProductPackage _unit;
        internal OrderItemOutsideCampaignRepository OrderItemOutsideCampaignRepository;

        public abstract bool IsDeliveryScheduleMode { get; }
        internal abstract Task ApplyAsync();

        internal OrderItemOutsideCampaign(EditableCampaignConditionProduct editableCampaignConditionProduct,
          EditableOrderItem editableOrderItem,
          ProductPackage unit,
          bool defaultIsActive)
        {
            _editableCampaignConditionProduct = editableCampaignConditionProduct;
            _editableOrderItem = editableOrderItem;
            _unit = unit;
            // The list presenter passes true only when the product has a single outside line.
            IsActive = defaultIsActive;
            OrderItemOutsideCampaignRepository = new OrderItemOutsideCampaignRepository();
        }

        public int OrderItemOutsideCampaignInternalId
        {
            get { return _editableOrderItem.OrderItemInternalId; }
        }

        public bool IsFractionalQuantity
        {
            get
            {
                return _editableCampaignConditionProduct.IsWithFractionalQuantity;
            }
        }

        public bool IsActive { get; set; }

        public ProductPackage Unit
        {
            get { return _unit; }
        }

        /// <summary>
        /// Raw quantity in the line's own unit, not converted.
        /// </summary>
        public decimal QuantityOutsideCampaign
        {
            get { return _editableOrderItem.Quantity; }
        }

        public async Task<ProductPackage> GetUnitOutsideCampaignAsync()
        {
            ProductPackage result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = (object)_editableOrderItem.Unit != null ? new ProductPackage(_editableOrderItem.Unit) : null;
            });

            return result;
        }

        public async Task<decimal?> GetRecalculateQuantityOutsideCampaignAsync()
        {
            decimal? result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Converts only when the line has a unit whose Name differs from the current
                // unit's Name; the same name or no unit returns null.
                if ((object)_editableOrderItem.Unit != null && !_editableOrderItem.Unit.Name.Equals(_unit.Name))
                {
                    result = OrderItemListOutsideCampaignPresenter.GetRecalculateFromUnitToUnit(_editableOrderItem.Quantity, _editableOrderItem.Unit, _unit.BlProductPackage);
                }
            });

            return result;
        }

        public async Task<ProductPackage> GetRecalculateUnitOutsideCampaignAsync()
        {
            ProductPackage result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Uses the same condition as GetRecalculateQuantityOutsideCampaignAsync, so the
                // converted quantity and this unit are either both present or both null.
                result = (object)_editableOrderItem.Unit != null && !_editableOrderItem.Unit.Name.Equals(_unit.Name) ? new ProductPackage(_unit.Name) : null;
            });

            return result;
        }

        public async Task<CodelistItem> GetTypeAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Only standard-typed lines yield a codelist item; every other type returns null.
                if (_editableOrderItem.Type.Type.Equals(OrderItemTypeType.Standard))
                {
                    result = new CodelistItem(((OrderStandardItemType)_editableOrderItem.Type).Value);
                }
            });

            return result;
        }

        internal void UnitChanged(ProductPackage unit)
        {
            _unit = unit;
        }
    }
}
