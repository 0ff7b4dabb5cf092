/*
 * Wraps one campaign condition product and keeps its quantity and unit in step with a
 * business-layer order line, which may not exist yet. When no line exists, quantity and unit are
 * held locally, and the line is created once both a nonzero quantity and a unit are known, or with
 * zero quantity when delivery schedules need one. A newly created line is appended to the list
 * handed in at construction and passed to any open delivery schedule presenter. After each change
 * that reaches the line, Quantity is re-read from it before the callback runs. All reads and
 * writes of the business-layer line run through CustomTaskScheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;
using ProductPackage = Ixritec.ApplicationLayer.Products.ProductPackage;

namespace Ixritec.ApplicationLayer.Campaigns
{
    /// <summary>
    /// An orderable condition product of a campaign condition group: its quantity and unit are
    /// written to the order line of the product, which is created on the first nonzero quantity.
    /// Every change is reported to the owning group, which recalculates its scales and maximums.
    /// </summary>
    public class EditableCampaignConditionProduct : ReadOnlyCampaignConditionProduct
    {
        #region Private Fields

        private readonly EditableCampaignConditionPresenter _editableCampaignConditionPresenter;
        /// <summary>
        /// List received at construction; lines this product creates are appended to it, so every
        /// holder of the same list sees them.
        /// </summary>
        private readonly List<EditableOrderItem> _editableOrderItems;
        private readonly EditableOrderDraft _editableOrderDraft;
        /// <summary>
        /// Called with this product after every quantity, unit, line creation or delivery schedule
        /// change.
        /// </summary>
        private readonly Func<EditableCampaignConditionProduct, Task> _totalQuantityChanged;

        #endregion

        #region Construction

        internal EditableCampaignConditionProduct(
            EditableCampaignConditionGroup editableCampaignConditionGroup,
            Campaign campaign,
            EditableCampaignConditionPresenter editableCampaignConditionPresenter,
            List<EditableOrderItem> editableOrderItems,
            EditableOrderItem editableOrderItem,
            EditableOrderDraft editableOrderDraft,
            BusinessLayer.Campaigns.CampaignConditionProduct campaignConditionProduct,
            string unitName,
            CampaignType campaignType,
            Func<EditableCampaignConditionProduct, Task> totalQuantityChanged)
            : base(editableOrderItem, editableOrderDraft, campaignConditionProduct, unitName, campaignType)
        {
            _editableCampaignConditionPresenter = editableCampaignConditionPresenter;
            _editableOrderItems = editableOrderItems;
            _editableOrderDraft = editableOrderDraft;
            _totalQuantityChanged = totalQuantityChanged;
        }

        #endregion

        #region Public Properties

        public override bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// The delivery schedule presenter from the last GetDeliveryScheduleListPresenterAsync
        /// call, or null.
        /// </summary>
        public EditableDeliveryScheduleListPresenter ActualEditableDeliveryScheduleListPresenter { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// An equal quantity writes nothing and raises nothing. Without a line, SetQuantityAsync(5)
        /// with no unit creates nothing and only stores 5 locally. A later SetUnitAsync(box)
        /// creates the line with 5.
        /// </summary>
        public async Task SetQuantityAsync(decimal quantity)
        {
            // The limit lives on ReadOnlyCampaignConditionProduct.Quantity.
            if (quantity > typeof(ReadOnlyCampaignConditionProduct).GetRuntimeProperty("Quantity").GetCustomAttribute<MaxAllowedPropertyValueAttribute>(false).MaxAllowedValue)
            {
                // The limit is read by reflection from the attribute on the base Quantity
                // property, so changing that attribute changes this check.
                throw new ArgumentOutOfRangeException("Quantity");
            }

            if (EditableOrderItem != null)
            {
                if (!quantity.Equals(EditableOrderItem.Quantity))
                {
                    await CustomTaskScheduler.Schedule(() => { EditableOrderItem.Quantity = quantity; });
                    await RaiseQuantityChangedEventAsync();
                }
            }
            else
            {
                // The current unit is fetched so a line can be created right away when a unit is
                // already chosen.
                await CreateOrderItemIfNeededAsync(quantity, await GetUnitAsync());
            }

            // Also runs when no line was created, so the requested value is kept locally either
            // way.
            Quantity = quantity;
        }

        public async Task SetUnitAsync(ProductPackage unit)
        {
            if (EditableOrderItem != null)
            {
                var currentUnit = await GetUnitAsync();

                // A null unit counts as a change only when a unit is currently set.
                if ((unit == null && currentUnit != null) || (unit != null && !unit.Equals(currentUnit)))
                {
                    await CustomTaskScheduler.Schedule(() => { EditableOrderItem.Unit = unit?.BlProductPackage; });
                    await RaiseQuantityChangedEventAsync();
                }
            }
            else
            {
                // Uses the quantity stored earlier, which lets a quantity entered before the unit
                // produce its line now.
                await CreateOrderItemIfNeededAsync(Quantity, unit);
            }

            // Runs even when nothing changed on the line, so the local unit always matches the
            // requested one.
            SetProductPackage(unit);
        }

        public async Task<EditableDeliveryScheduleListPresenter> GetDeliveryScheduleListPresenterAsync()
        {
            // Cleared first, so a draft without delivery schedules returns null and drops any
            // earlier presenter.
            ActualEditableDeliveryScheduleListPresenter = null;

            // Delivery schedules exist only when the draft allows them.
            if (_editableOrderDraft.IsAllowedDeliverySchedule)
            {
                var editableDeliverySchedules = new List<Ixritec.ApplicationLayer.Documents.Orders.EditableDeliverySchedule>();

                await CustomTaskScheduler.Schedule(() =>
                {
                    // Without a line the presenter starts empty; its loader callback creates a
                    // line when schedules are first needed.
                    if (EditableOrderItem != null)
                    {
                        EditableOrderItem.DeliverySchedules.LoadItems();

                        foreach (var editableDeliverySchedule in EditableOrderItem.DeliverySchedules)
                        {
                            editableDeliverySchedules.Add(new Ixritec.ApplicationLayer.Documents.Orders.EditableDeliverySchedule(_editableOrderDraft, editableDeliverySchedule));
                        }
                    }
                });

                // Schedule changes are reported through the same callback path as quantity
                // changes.
                ActualEditableDeliveryScheduleListPresenter = new EditableDeliveryScheduleListPresenter(
                    _editableOrderDraft, editableDeliverySchedules, GetEditableDeliveryScheduleCollectionLoaded,
                    RaiseQuantityChangedEventAsync, EditableOrderItem);
            }

            return ActualEditableDeliveryScheduleListPresenter;
        }

        /// <summary>
        /// The order lines of this product outside the campaign, shown in the unit of this product.
        /// </summary>
        public async Task<OrderItemListOutsideCampaignPresenter> GetOrderItemListOutsideCampaignPresenterAsync()
        {
            return new OrderItemListOutsideCampaignPresenter(_editableOrderDraft, this, _editableCampaignConditionPresenter, await GetUnitAsync());
        }

        #endregion

        /// <summary>
        /// Releases only the presenter reference; the order line and the list are left untouched.
        /// </summary>
        internal void Dispose()
        {
            ActualEditableDeliveryScheduleListPresenter = null;
        }

        #region Private Methods

        private async Task CreateOrderItemIfNeededAsync(decimal? quantity, ProductPackage productPackage)
        {
            // No line is created for a zero or missing quantity, or without a unit.
            if (EditableOrderItem == null && quantity.HasValue && quantity != decimal.Zero && productPackage != null)
            {
                await CreateEditableOrderItemAsync(quantity.Value, productPackage);
                await RaiseQuantityChangedEventAsync();
            }
        }

        private async Task CreateEditableOrderItemAsync(decimal quantity, ProductPackage productPackage)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                var objectData = new EditableOrderItemCreatingData(BlProduct, (CodelistItem) null,
                    productPackage?.BlProductPackage, quantity);

                // Exactly one creating-data entry is passed, so the first row returned is this
                // product's line.
                var createdItems = _editableOrderDraft.BlOrderDraft.OrderItems.AddNewOrderRows(new List<EditableOrderItemCreatingData> {objectData});

                // One creating-data entry is passed, so the first created row belongs to this
                // product.
                EditableOrderItem = createdItems.First();
                _editableOrderItems.Add(EditableOrderItem);

                // A presenter opened before the line existed still points at no line, so it is
                // moved to the new one.
                if (ActualEditableDeliveryScheduleListPresenter != null)
                {
                    ActualEditableDeliveryScheduleListPresenter.ChangeBlEditableOrderItem(EditableOrderItem);
                }
            });
        }

        private async Task RaiseQuantityChangedEventAsync()
        {
            // The line's value wins over the local one when a line exists.
            Quantity = EditableOrderItem != null ? EditableOrderItem.Quantity : Quantity;

            await _totalQuantityChanged(this);
        }

        private async Task<EditableDeliveryScheduleCollection> GetEditableDeliveryScheduleCollectionLoaded()
        {
            // CreateOrderItemIfNeededAsync would skip a zero quantity, so the line is created
            // directly here, and no quantity change is raised. A missing unit is passed through as
            // null.
            if (EditableOrderItem == null)
            {
                // Delivery schedules need an order line, so one is created with zero quantity.
                await CreateEditableOrderItemAsync(decimal.Zero, await GetUnitAsync());
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                // Loads the schedules only once per line; later calls reuse the loaded collection.
                if (!EditableOrderItem.DeliverySchedules.IsLoaded)
                {
                    EditableOrderItem.DeliverySchedules.LoadItems();
                }
            });

            return EditableOrderItem.DeliverySchedules;
        }

        #endregion
    }
}
