/*
 * Presents one product quota in display units. Create wraps the business quota, its display unit
 * as a ProductPackage and its optional territory, then calculates the available amount right away.
 * Value and AvailableValue are the business amounts divided by the package quantity. When the
 * order's quantity or unit changes, the presenter calls OnQuantityOrUnitWasChanged. That method
 * recalculates on the custom scheduler and then raises AvailableQuantityWasChanged through the UI
 * context. The customer group and HQ customer are wrapped on the scheduler and come back as null
 * when the business quota has none.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Groups;
using Ixritec.ApplicationLayer.Territories;
using Ixritec.BusinessLayer.Products.Quota;

namespace Ixritec.ApplicationLayer.Products.Quota
{
        public class ProductQuota
        {
                /// <summary>
                /// This is a public delegate field, not an event. It is invoked after each
                /// recalculation started by OnQuantityOrUnitWasChanged, through the UI context.
                /// </summary>
                public EventHandler AvailableQuantityWasChanged;

                #region Fields

                private readonly global::Ixritec.BusinessLayer.Products.Quota.ProductQuota _productQuotaBl;

                #endregion

                #region Constructors

                /// <summary>
                /// The constructor is private. Create builds the display-unit package and the
                /// territory and then calculates AvailableValue, which this constructor does not
                /// set.
                /// </summary>
                private ProductQuota(
                    global::Ixritec.BusinessLayer.Products.Quota.ProductQuota productQuotaBl,
                    ProductPackage productPackage,
                    Territory territory)
                {
                        _productQuotaBl = productQuotaBl;

                        Id = productQuotaBl.Id;
                        ProductPackage = productPackage;
                        Territory = territory;
                        // Example: a business value of 120 with a package Qty of 12 gives a Value
                        // of 10. Qty must be nonzero, because decimal division by zero throws.
                        Value = _productQuotaBl.Value/ProductPackage.Qty;
                }

                #endregion

                #region Properties

                public String Id { get; }

                /// <summary>
                /// Value is fixed at construction, while AvailableValue changes each time it is
                /// recalculated.
                /// </summary>
                public Decimal Value { get; }

                /// <summary>
                /// This is in display units, like Value, and is set only by
                /// RecalculateAvailableQuantity.
                /// </summary>
                public Decimal AvailableValue { get; private set; }

                public ProductPackage ProductPackage { get; }

                public DateTime? ValidFrom
                {
                        get { return _productQuotaBl.ValidFrom; }
                }

                public DateTime? ValidTill
                {
                        get { return _productQuotaBl.ValidTill; }
                }

                public ProductQuotaType Type
                {
                        get
                        {
                                // Any business type not listed below falls back to InTotal.
                                var quotaType = ProductQuotaType.InTotal;

                                switch (_productQuotaBl.Type)
                                {
                                        case global::Ixritec.BusinessLayer.Products.Quota.ProductQuotaType.InTotal:
                                                // An InTotal quota tied to a territory is shown as a
                                                // per-territory quota.
                                                quotaType = (Territory == null) ? ProductQuotaType.InTotal : ProductQuotaType.ForTerritory;
                                                break;

                                        case global::Ixritec.BusinessLayer.Products.Quota.ProductQuotaType.PerActivity:
                                                quotaType = ProductQuotaType.PerActivity;
                                                break;

                                        case global::Ixritec.BusinessLayer.Products.Quota.ProductQuotaType.PerCustomer:
                                                quotaType = ProductQuotaType.PerCustomer;
                                                break;

                                        case global::Ixritec.BusinessLayer.Products.Quota.ProductQuotaType.PerOrder:
                                                quotaType = ProductQuotaType.PerOrder;
                                                break;
                                }

                                return quotaType;
                        }
                }

                #endregion

                #region Methods

                /// <summary>
                /// The wrapping happens on the custom scheduler. The result is null when the
                /// business quota has no customer group.
                /// </summary>
                public async Task<CustomerGroup> GetCustomerGroupAsync()
                {
                        CustomerGroup result = null;

                        await
                                CustomTaskScheduler.Schedule(() =>
                                {
                                        if (_productQuotaBl.CustomerGroup != null)
                                        {
                                                result = new CustomerGroup(_productQuotaBl.CustomerGroup);
                                        }
                                });

                        return result;
                }

                /// <summary>
                /// This works the same way as GetCustomerGroupAsync: the result is null when there
                /// is no HQ customer.
                /// </summary>
                public async Task<Customer> GetCustomerHqAsync()
                {
                        Customer result = null;

                        await
                                CustomTaskScheduler.Schedule(() =>
                                {
                                        if (_productQuotaBl.CustomerHQ != null)
                                        {
                                                result = new Customer(_productQuotaBl.CustomerHQ);
                                        }
                                });

                        return result;
                }

                #region properties

                public Territory Territory { get; private set; }

                #endregion

                /// <summary>
                /// This is async void, so callers cannot await it. The recalculation finishes on
                /// the scheduler before the event is posted to the UI context.
                /// </summary>
                internal async void OnQuantityOrUnitWasChanged()
                {
                        await CustomTaskScheduler.Schedule(RecalculateAvailableQuantity);
                        ApplicationSessionContext.Instance.PostInUiContext(OnProductQuotaQuantityOrUnitWasChangedEvent);
                }

                #endregion

                #region Class Methods

                internal static ProductQuota Create(
                    global::Ixritec.BusinessLayer.Products.Quota.ProductQuota productQuotaBl)
                {
                        // The quota's display unit supplies the Qty used to convert amounts into
                        // display units.
                        var displayUnit = new ProductPackage(productQuotaBl.DisplayUnit);
                        var territory = (productQuotaBl.Territory == null)
                            ? null : new Territory(productQuotaBl.Territory);

                        var productQuota = new ProductQuota(productQuotaBl, displayUnit, territory);
                        // AvailableValue is calculated at once and on the calling thread. It
                        // therefore already has a value before the quota is returned or sorted.
                        productQuota.RecalculateAvailableQuantity();

                        return productQuota;
                }

                #endregion

                private void OnProductQuotaQuantityOrUnitWasChangedEvent()
                {
                       AvailableQuantityWasChanged?.Invoke(this, EventArgs.Empty);
                }

                private void RecalculateAvailableQuantity()
                {
                        // Example: a value of 120 with 48 already spent leaves 72, which is 6 in
                        // packages of 12.
                        var spentValue = _productQuotaBl.GetSpentValue();
                        var availableValue = _productQuotaBl.Value - spentValue;

                        AvailableValue = availableValue / ProductPackage.Qty;
                }
        }
}
