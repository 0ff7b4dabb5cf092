/*
 * Loads and caches the product quotas of one business quota collection and tells the UI when that
 * set changes. The first GetProductQuotasAsync call loads the quotas on the custom scheduler,
 * wraps them with ProductQuota.Create and sorts them by remaining amount in base units; later
 * calls return the cached collection. A change of delivery date reloads the quotas and raises
 * ProductQuotasWasChanged when the set of ids differs. A change of quantity or unit only makes
 * each cached quota recalculate its own available amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Products.Quota;

namespace Ixritec.ApplicationLayer.Products.Quota
{
        public class ProductQuotaPresenter
        {
                /// <summary>
                /// This is raised through the UI context only. RaiseProductQuotasChangedEvent posts
                /// it there.
                /// </summary>
                public event EventHandler ProductQuotasWasChanged;

                #region Fields

                /// <summary>
                /// This business collection is reloaded on every internal load, so it always
                /// reflects the current state of the business layer.
                /// </summary>
                private readonly global::Ixritec.BusinessLayer.Products.Quota.ProductQuotaCollection _productQuotaCollection;

                /// <summary>
                /// This stays null until the first load. It can be replaced later by
                /// OnDeliveryDateWasChanged.
                /// </summary>
                private CollectionPresenter<ProductQuota> _productQuotas;

                #endregion

                #region Constructors

                internal ProductQuotaPresenter(global::Ixritec.BusinessLayer.Products.Quota.ProductQuotaCollection productQuotaCollection)
                {
                        _productQuotaCollection = productQuotaCollection;
                }

                #endregion

                #region Methods

                /// <summary>
                /// Only the first call loads. Later calls return the same cached collection until a
                /// delivery date change replaces it.
                /// </summary>
                public async Task<CollectionPresenter<ProductQuota>> GetProductQuotasAsync()
                {
                        if (_productQuotas == null)
                        {
                                _productQuotas = await GetProductQuotasInternalAsync();
                        }

                        return _productQuotas;
                }

                /// <summary>
                /// When no quotas were loaded yet, the event is raised without loading anything.
                /// Otherwise the quotas are reloaded, and the event is raised when the count
                /// differs or when some old id is missing from the new set.
                /// </summary>
                internal async void OnDeliveryDateWasChanged()
                {
                        var hadNotSelectedQuotasLoaded = (_productQuotas == null);
                        var oldProductQuotas = _productQuotas;

                        if (oldProductQuotas != null)
                        {
                                // The new set is loaded first so that the old and new ids can be
                                // compared.
                                _productQuotas = await GetProductQuotasInternalAsync();

                                if (oldProductQuotas.Count != _productQuotas.Count)
                                {
                                        hadNotSelectedQuotasLoaded = true;
                                }
                                else
                                {
                                        // Example: old ids {A,B} and new ids {B,A} count as
                                        // unchanged. Old {A,B} and new {A,C} count as changed.
                                        // Only old ids are checked against the new set, which is
                                        // enough once the counts are equal.
                                        hadNotSelectedQuotasLoaded = !oldProductQuotas.All(quota => _productQuotas.Any(q => quota.Id == q.Id));
                                }
                                // With the same quotas, the objects the screen already holds stay in use.
                                if (!hadNotSelectedQuotasLoaded)
                                {
                                        _productQuotas = oldProductQuotas;
                                }
                        }

                        if (hadNotSelectedQuotasLoaded)
                        {
                                RaiseProductQuotasChangedEvent();
                        }
                }

                internal void OnQuantityOrUnitWasChanged()
                {
                        // If the quotas were never loaded, there is nothing to recalculate.
                        if (_productQuotas != null)
                        {
                                foreach (var productQuota in _productQuotas)
                                {
                                        // Each quota recalculates in the background and raises its
                                        // own AvailableQuantityWasChanged event.
                                        productQuota.OnQuantityOrUnitWasChanged();
                                }
                        }
                }

                #endregion

                #region Private Methods

                private void RaiseProductQuotasChangedEvent()
                {
                        // Posting to the UI context lets handlers touch UI objects even when the
                        // change comes from scheduler work.
                        ApplicationSessionContext.Instance.PostInUiContext(OnProductQuotasWasChangedEvent);
                }

                private void OnProductQuotasWasChangedEvent()
                {
                        ProductQuotasWasChanged?.Invoke(this, EventArgs.Empty);
                }

                private async Task<CollectionPresenter<ProductQuota>> GetProductQuotasInternalAsync()
                {
                        var productQuotas = new List<ProductQuota>();

                        await
                                CustomTaskScheduler.Schedule(() =>
                                {
                                        // Loading and wrapping run together in the scheduled work,
                                        // because ProductQuota.Create reads business data while it
                                        // calculates AvailableValue.
                                        _productQuotaCollection.LoadItems();
                                        foreach (var productQuotaBl in _productQuotaCollection)
                                        {
                                                productQuotas.Add(ProductQuota.Create(productQuotaBl));
                                        }
                                });

                        // Quotas are sorted in ascending order by available amount in base units.
                        // Example: 2 packages of 12 (24) comes before 30 packages of 1 (30), so
                        // the quota with the least remaining comes first.
                        productQuotas.Sort((q1, q2) => (q1.AvailableValue * q1.ProductPackage.Qty).CompareTo(q2.AvailableValue * q2.ProductPackage.Qty));

                        return new CollectionPresenter<ProductQuota>(productQuotas);
                }

                #endregion
        }
}
