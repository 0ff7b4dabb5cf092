/*
 * Serves the selectable values of an order draft and the async setters for its header fields. The
 * selectable values include partner customers, wholesalers, payment terms, codelist values and
 * order row types. Most methods run their business-layer work inside CustomTaskScheduler.Schedule,
 * store the result in a local, and read that local only after the await completes. Setters call a
 * synchronous Set method that reports whether the value changed, and they refresh automatic
 * validation only when it did. Delivery date and wholesaler changes then run extra async follow-up
 * outside the scheduled delegate. State shared between calls lives in fields: cached
 * related-partner flags, the current quick-order presenters and caches of order items loaded per
 * product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.ApplicationLayer.PaymentTerms;
using Bl = Ixritec.BusinessLayer;
using BlInfrastructure = Ixritec.BusinessLayer.Infrastructure;
using BlCustomers = Ixritec.BusinessLayer.Customers;
using BlDocumentsOrders = Ixritec.BusinessLayer.Documents.Orders;
using BlPaymentTerms = Ixritec.BusinessLayer.PaymentTerms;
using BlProducts = Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Provides functionality for editing of an order draft.
    /// </summary>
    public partial class EditableOrderDraft : Order, IDisposable
    {
        #region public methods

        /// <summary>
        /// Passes the formatter straight to the draft configuration and returns its list unchanged,
        /// without going through CustomTaskScheduler like the other lookups in this file.
        /// </summary>
        public async Task<List<OrderItemFieldTypeWithLabel>> GetAvailableQuickEntryOrderItemFieldsAsync(IOrderItemFieldLabelFormatter formatter)
        {
            return await Configuration.GetAvailableQuickEntryOrderItemFieldTypes(formatter);
        }

        /// <summary>
        /// Asks the business-layer order items which item types the given product allows, then
        /// converts that codelist collection into a presenter. The lookup runs on the scheduler,
        /// and the conversion is awaited afterwards, outside the scheduled delegate.
        /// </summary>
        internal async Task<CollectionPresenter<Codelists.CodelistItem>> GetAvailableOrderRowTypesAsync(OrderProduct product)
        {
            Bl.Codelists.CodelistItemCollection orderRowTypesBl = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                orderRowTypesBl = BlOrderDraft.OrderItems.GetAvailableOrderItemTypesForProduct(product.BlProduct);
            });

            return await orderRowTypesBl.GetCodelistValuesAsync();
        }

        /// <summary>
        /// Installs a new quick-order product list presenter in the slot that matches its Type.
        /// Outside quick order mode, or for a Type other than Available or Ordered, the call does
        /// nothing, so the passed presenter is neither stored, subscribed nor disposed here.
        /// </summary>
        internal void ChangeCurrentProductsPresenter(QuickOrderProductListPresenter quickOrderProductListPresenter)
        {
            if (OrderMode.IsQuickOrderModeEnabled)
            {
                if (quickOrderProductListPresenter.Type == OrderProductListPresenterType.Available)
                {
                    // The previous presenter is unsubscribed before it is disposed, so its event
                    // no longer reaches this draft. This class disposes the presenters it
                    // replaces.
                    if (_availableProducts != null)
                    {
                        _availableProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                        _availableProducts.Dispose();
                    }

                    _availableProducts = quickOrderProductListPresenter;
                    // Both slots feed the same handler, so a change in either the available or the
                    // ordered list takes the same path through this draft.
                    _availableProducts.OrderedProductsChanged += HandleOrderProductListPresenterOrderedProductsChanged;
                }
                else if (quickOrderProductListPresenter.Type == OrderProductListPresenterType.Ordered)
                {
                    // Same replace-unsubscribe-dispose sequence as the Available slot, applied to
                    // the ordered-products presenter.
                    if (_orderedProducts != null)
                    {
                        _orderedProducts.OrderedProductsChanged -= HandleOrderProductListPresenterOrderedProductsChanged;
                        _orderedProducts.Dispose();
                    }

                    _orderedProducts = quickOrderProductListPresenter;
                    _orderedProducts.OrderedProductsChanged += HandleOrderProductListPresenterOrderedProductsChanged;
                }
            }
        }

        /// <summary>
        /// Reads the pricing date on the scheduler and returns it after the await. The result is
        /// null when the draft's PricingDate is null.
        /// </summary>
        internal async Task<DateTime?> GetPricingDateAsync()
        {
            DateTime? result = null;
            await CustomTaskScheduler.Schedule(() => { result = _orderDraft.PricingDate; });
            return result;
        }

        /// <summary>
        /// Loads payment terms through an unfiltered LoadItems on a new business-layer collection
        /// and wraps each one in an application-layer PaymentTerm, keeping load order. The list is
        /// filled inside the delegate and handed to the presenter only after the await, so the
        /// presenter receives the finished list.
        /// </summary>
        internal async Task<CollectionPresenter<PaymentTerm>> GetAvailablePaymentTermsAsync()
        {
            var result = new List<PaymentTerm>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var paymentTermsBl = new BlPaymentTerms.PaymentTermCollection();
                paymentTermsBl.LoadItems();

                foreach (var paymentTerm in paymentTermsBl)
                {
                    result.Add(new PaymentTerm(paymentTerm));
                }
            });

            return new CollectionPresenter<PaymentTerm>(result);
        }

        /// <summary>
        /// Lists the wholesalers linked to the draft's customer for the draft's sales team, sorted
        /// by name ascending. A null, empty or whitespace-only searchText adds no full-text filter,
        /// so every linked wholesaler is listed.
        /// </summary>
        internal async Task<CustomerListPresenter> GetAvailableRelatedWholesalersAsync(string searchText)
        {
            CustomerListPresenter customerListPresenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var sorting = new BlCustomers.CustomerSortingBuilder();
                sorting.AddSortingByName(BlInfrastructure.SortingDirection.Ascending);

                // The collection is taken from the customer's sales-team data instead of being
                // created here, so LoadItems below fills that object.
                var customersBl = this._orderDraft.Customer.GetSTData(this._orderDraft.SalesTeam).Wholesalers;

                var filter = new BlCustomers.CustomerCollectionFilterBuilder();
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    filter.FilterCustomersUsingFulltext(searchText);
                }

                customersBl.LoadItems(filter, sorting);

                customerListPresenter = new CustomerListPresenter(customersBl);
            });

            return customerListPresenter;
        }

        /// <summary>
        /// Unlike the related variant, this searches the whole customer collection. The filter
        /// limits it to the draft's sales team and to wholesalers, and adds full-text search only
        /// for non-blank text. For example, a searchText of "  " still returns every wholesaler of
        /// the sales team.
        /// </summary>
        internal async Task<CustomerListPresenter> GetAvailableAllWholesalersAsync(string searchText)
        {
            CustomerListPresenter customerListPresenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                var sorting = new BlCustomers.CustomerSortingBuilder();
                sorting.AddSortingByName(BlInfrastructure.SortingDirection.Ascending);

                var customersBl = new BlCustomers.CustomerCollection();

                var filter = new BlCustomers.CustomerCollectionFilterBuilder();
                filter.FilterCustomersForSalesTeams(_orderDraft.SalesTeam);
                filter.FilterCustomersWhereCustomerIsWholesaler();
                if (!string.IsNullOrWhiteSpace(searchText))
                {
                    filter.FilterCustomersUsingFulltext(searchText);
                }

                customersBl.LoadItems(filter, sorting);

                customerListPresenter = new CustomerListPresenter(customersBl);
            });
            
            return customerListPresenter;
        }

        /// <summary>
        /// Lists payer partners with a fallback: the customer's related payers when any exist,
        /// otherwise all customers of the draft's sales team. _hasAnyRelatedPayer remembers which
        /// case applies across calls. Null means not decided yet, true keeps using related payers,
        /// and false skips them on every later call.
        /// </summary>
        internal async Task<CustomerListPresenter> GetAvailablePayerPartnersAsync(string searchText)
        {
            CustomerListPresenter customerListPresenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                BlCustomers.CustomerCollection customersBl = null;
                BlCustomers.CustomerCollectionFilterBuilder filter;

                var sorting = new BlCustomers.CustomerSortingBuilder();
                sorting.AddSortingByName(BlInfrastructure.SortingDirection.Ascending);

                //Find if there are any related customers
                if (_hasAnyRelatedPayer == null || _hasAnyRelatedPayer.Value)
                {
                    customersBl = _orderDraft.Customer.GetSTData(this._orderDraft.SalesTeam).PayerPartners;
                    filter = new BlCustomers.CustomerCollectionFilterBuilder();
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filter.FilterCustomersUsingFulltext(searchText);
                    }

                    customersBl.LoadItems(filter, sorting);
                    // The flag is set only here, on the first call. It takes its value from that
                    // call's count, which already reflects that call's search text, and it is not
                    // recomputed later.
                    if (_hasAnyRelatedPayer == null)
                    {
                        this._hasAnyRelatedPayer = customersBl.Count > 0;
                    }
                }

                //If there are no related customers, show sales team customers
                if (!_hasAnyRelatedPayer.Value)
                {
                    customersBl = new BlCustomers.CustomerCollection();
                    filter = new BlCustomers.CustomerCollectionFilterBuilder();
                    filter.FilterCustomersForSalesTeams(_orderDraft.SalesTeam);
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filter.FilterCustomersUsingFulltext(searchText);
                    }

                    customersBl.LoadItems(filter, sorting);
                }
                
                customerListPresenter = new CustomerListPresenter(customersBl);
            });

            return customerListPresenter;
        }

        /// <summary>
        /// Same fallback scheme as the payer lookup, applied to ship-to partners. It has its own
        /// flag, _hasAnyRelatedShipTo, so payer, ship-to and bill-to each decide independently.
        /// </summary>
        internal async Task<CustomerListPresenter> GetAvailableShipToPartnersAsync(string searchText)
        {
            CustomerListPresenter customerListPresenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                BlCustomers.CustomerCollection customersBl = null;
                BlCustomers.CustomerCollectionFilterBuilder filter;

                var sorting = new BlCustomers.CustomerSortingBuilder();
                sorting.AddSortingByName(BlInfrastructure.SortingDirection.Ascending);

                //Find if there are any related customers
                if (_hasAnyRelatedShipTo == null || _hasAnyRelatedShipTo.Value)
                {
                    customersBl = _orderDraft.Customer.GetSTData(this._orderDraft.SalesTeam).ShipToPartners;
                    filter = new BlCustomers.CustomerCollectionFilterBuilder();
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filter.FilterCustomersUsingFulltext(searchText);
                    }

                    customersBl.LoadItems(filter, sorting);
                    // Set once, from the count of the first load, including that call's search
                    // filter.
                    if (_hasAnyRelatedShipTo == null)
                    {
                        this._hasAnyRelatedShipTo = customersBl.Count > 0;
                    }
                }
                //If there are no related customers, show sales team customers
                if (!_hasAnyRelatedShipTo.Value)
                {
                    customersBl = new BlCustomers.CustomerCollection();
                    filter = new BlCustomers.CustomerCollectionFilterBuilder();
                    filter.FilterCustomersForSalesTeams(_orderDraft.SalesTeam);
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filter.FilterCustomersUsingFulltext(searchText);
                    }

                    customersBl.LoadItems(filter, sorting);
                }
                
                customerListPresenter = new CustomerListPresenter(customersBl);
            });

            return customerListPresenter;
        }

        /// <summary>
        /// Bill-to counterpart of the payer and ship-to lookups; its decision is cached in
        /// _hasAnyRelatedBillTo.
        /// </summary>
        internal async Task<CustomerListPresenter> GetAvailableBillToPartnersAsync(string searchText)
        {
            CustomerListPresenter customerListPresenter = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                BlCustomers.CustomerCollection customersBl = null;
                BlCustomers.CustomerCollectionFilterBuilder filter;

                var sorting = new BlCustomers.CustomerSortingBuilder();
                sorting.AddSortingByName(BlInfrastructure.SortingDirection.Ascending);

                //Find if there are any related customers
                if (_hasAnyRelatedBillTo == null || _hasAnyRelatedBillTo.Value)
                {
                    customersBl = _orderDraft.Customer.GetSTData(this._orderDraft.SalesTeam).BillToPartners;
                    filter = new BlCustomers.CustomerCollectionFilterBuilder();
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filter.FilterCustomersUsingFulltext(searchText);
                    }

                    customersBl.LoadItems(filter, sorting);
                    if (_hasAnyRelatedBillTo == null)
                    {
                        this._hasAnyRelatedBillTo = customersBl.Count > 0;
                    }
                }
                //If there are no related customers, show sales team customers
                if (!_hasAnyRelatedBillTo.Value)
                {
                    // Fallback list: customers of the draft's sales team, filtered by the same
                    // search text when it is not blank.
                    customersBl = new BlCustomers.CustomerCollection();
                    filter = new BlCustomers.CustomerCollectionFilterBuilder();
                    filter.FilterCustomersForSalesTeams(_orderDraft.SalesTeam);
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filter.FilterCustomersUsingFulltext(searchText);
                    }

                    customersBl.LoadItems(filter, sorting);
                }
                
                customerListPresenter = new CustomerListPresenter(customersBl);
            });

            return customerListPresenter;
        }

        /// <summary>
        /// Each codelist setter follows the same shape. The synchronous setter returns whether the
        /// value actually changed, and only then is automatic validation refreshed. Both steps run
        /// in the same scheduled delegate, so validation sees the new value.
        /// </summary>
        internal async Task SetCodelist1ValueAsync(Codelists.CodelistItem codelistItem1)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetCodelist1Value(codelistItem1))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetCodelist2ValueAsync(Codelists.CodelistItem codelistItem2)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetCodelist2Value(codelistItem2))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetCodelist3ValueAsync(Codelists.CodelistItem codelistItem3)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetCodelist3Value(codelistItem3))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetCodelist4ValueAsync(Codelists.CodelistItem codelistItem4)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetCodelist4Value(codelistItem4))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetCodelist5ValueAsync(Codelists.CodelistItem codelistItem5)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetCodelist5Value(codelistItem5))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetCodelist6ValueAsync(Codelists.CodelistItem codelistItem6)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetCodelist6Value(codelistItem6))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        /// <summary>
        /// Payment term follows the same change-then-validate pattern; an unchanged term does not
        /// trigger validation.
        /// </summary>
        internal async Task SetPaymentTermAsync(PaymentTerm paymentTerm)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetPaymentTerm(paymentTerm))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        /// <remark>
        /// This method might reset CampaignFilter.
        /// </remark>
        internal async Task SetDeliveryDateAsync(DateTime? deliveryDate)
        {
            // The changed flag is captured inside the delegate and tested again after the await,
            // because the campaign filter reset is async and runs outside the scheduled work. An
            // unchanged date touches neither validation nor the campaign filter.
            bool parametersChanged = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                parametersChanged = SetDeliveryDate(deliveryDate);

                if (parametersChanged)
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
            if (parametersChanged)
            {
                await ResetCampaignFilterAsync();
            }
        }

        internal async Task SetDeliveryRemarkAsync(string deliveryRemark)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetDeliveryRemark(deliveryRemark))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetWholesalerAsync(Customer wholesaler)
        {
            // Same two-stage pattern as the delivery date. Products are re-raised for the
            // wholesaler listing filter only after the scheduled change completes, and only if the
            // wholesaler really changed.
            bool wholesalerChanged = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                wholesalerChanged = this.SetWholesaler(wholesaler);
                if (wholesalerChanged)
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });

            if (wholesalerChanged)
            {
                await RaiseProductsChangedForWholesalerListingFilterAsync();
            }
        }
        
        /// <summary>
        /// Runs synchronously without the scheduler and copies the draft's external pricing state
        /// into ExternalPricingSuccessfullyFinished. When _orderDraft is null, the property keeps
        /// its previous value.
        /// </summary>
        internal void RefreshExternalPricingSuccessfullyFinished()
        {
            if (_orderDraft != null)
            {
                ExternalPricingSuccessfullyFinished = _orderDraft.IsExternalyPriced;
            }
        }

        /// <summary>
        /// Bill-to, ship-to and payer setters accept any ICustomerInfo and use the same
        /// change-then-validate pattern.
        /// </summary>
        internal async Task SetBillToAsync(ICustomerInfo billTo)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetBillTo(billTo))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetShipToAsync(ICustomerInfo shipTo)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetShipTo(shipTo))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetPayerAsync(ICustomerInfo payer)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetPayer(payer))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        /// <summary>
        /// A one-time customer change refreshes validation only when SetOneTimeCustomer reports a
        /// change.
        /// </summary>
        internal async Task SetOneTimeCustomerAsync(OneTimeCustomer oneTimeCustomer)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetOneTimeCustomer(oneTimeCustomer))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        /// <summary>
        /// Reads the first codelist's candidate values on the scheduler, then converts them into a
        /// presenter after the await. The five methods below differ only in which
        /// CodelistNPossibleValues property they read.
        /// </summary>
        internal async Task<CollectionPresenter<Codelists.CodelistItem>> GetCodelist1PossibleValuesAsync()
        {
            Bl.Codelists.CodelistItemCollection codelistItemsBl = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemsBl = _orderDraft.Codelist1PossibleValues;
            });
            
            return await codelistItemsBl.GetCodelistValuesAsync();
        }

        internal async Task<CollectionPresenter<Codelists.CodelistItem>> GetCodelist2PossibleValuesAsync()
        {
            Bl.Codelists.CodelistItemCollection codelistItemsBl = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemsBl = _orderDraft.Codelist2PossibleValues;
            });
            
            return await codelistItemsBl.GetCodelistValuesAsync();
        }

        internal async Task<CollectionPresenter<Codelists.CodelistItem>> GetCodelist3PossibleValuesAsync()
        {
            Bl.Codelists.CodelistItemCollection codelistItemsBl = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemsBl = _orderDraft.Codelist3PossibleValues;
            });
            
            return await codelistItemsBl.GetCodelistValuesAsync();
        }

        internal async Task<CollectionPresenter<Codelists.CodelistItem>> GetCodelist4PossibleValuesAsync()
        {
            Bl.Codelists.CodelistItemCollection codelistItemsBl = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemsBl = _orderDraft.Codelist4PossibleValues;
            });
            
            return await codelistItemsBl.GetCodelistValuesAsync();
        }

        internal async Task<CollectionPresenter<Codelists.CodelistItem>> GetCodelist5PossibleValuesAsync()
        {
            Bl.Codelists.CodelistItemCollection codelistItemsBl = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemsBl = _orderDraft.Codelist5PossibleValues;
            });
            
            return await codelistItemsBl.GetCodelistValuesAsync();
        }

        internal async Task<CollectionPresenter<Codelists.CodelistItem>> GetCodelist6PossibleValuesAsync()
        {
            Bl.Codelists.CodelistItemCollection codelistItemsBl = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                codelistItemsBl = _orderDraft.Codelist6PossibleValues;
            });
            
            return await codelistItemsBl.GetCodelistValuesAsync();
        }

        /// <summary>
        /// PO number, text, integer, decimal and note setters share the change-then-validate
        /// pattern. A null integer or decimal is passed to the setter as is.
        /// </summary>
        internal async Task SetOrderPONumberAsync(string orderPONumber)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetOrderPONumber(orderPONumber))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetTextFieldAsync(string textField)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetTextField(textField))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetIntegerFieldAsync(int? integerField)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetIntegerField(integerField))
                {
                    RefreshAutomaticValidationIfNeeded();
                }                
            });
        }

        internal async Task SetDecimalFieldAsync(decimal? decimalField)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetDecimalField(decimalField))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        internal async Task SetNoteAsync(string note)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SetNote(note))
                {
                    RefreshAutomaticValidationIfNeeded();
                }
            });
        }

        /// <summary>
        /// Returns the editable items of one product, building them once and reusing them
        /// afterwards. _productOrderItemLoaded records product ids already loaded from the business
        /// layer. _actualOrderItems maps order item internal ids to EditableOrderItem instances, so
        /// each business-layer item gets a single wrapper.
        /// </summary>
        internal async Task<List<EditableOrderItem>> GetActualOrderItemsForProductAsync(BlProducts.Product product)
        {
            var result = new List<EditableOrderItem>();
            await CustomTaskScheduler.Schedule(() =>
            {
                // First request for this product: the id is marked as loaded before the load runs,
                // so later calls take the cached branch.
                if (!_productOrderItemLoaded.Contains(product.ProductInternalId))
                {
                    _productOrderItemLoaded.Add(product.ProductInternalId);

                    // LoadItems runs on the draft's own OrderItems collection object, with a
                    // filter limited to this product and sorted by _productSorting.
                    var orderItems = _orderDraft.OrderItems;

                    var filter = new BlDocumentsOrders.OrderItemCollectionFilterBuilder();
                    filter.FilterOrderItemsWhereProductIs(product);

                    orderItems.LoadItems(filter, _productSorting);

                    // Items are ordered by type sequence number, then type name, then type
                    // internal id, and result follows that order.
                    foreach (var orderItemBl in orderItems.OrderBy(x => GetTypeSequenceNumber(x.Type)).ThenBy(x => GetTypeName(x.Type)).ThenBy(x => GetTypeInternalId(x.Type)))
                    {
                        // Existing wrappers are reused, so a caller keeps the same
                        // EditableOrderItem instance across calls. Only missing ones are created,
                        // each with the current draft configuration.
                        if (!_actualOrderItems.ContainsKey(orderItemBl.OrderItemInternalId))
                        {
                            _actualOrderItems.Add(orderItemBl.OrderItemInternalId, EditableOrderItem.Create(orderItemBl, this ,GetEditableOrderDraftConfiguration()));
                        }

                        result.Add(_actualOrderItems[orderItemBl.OrderItemInternalId]);
                    }
                }
                else
                {
                    // Later requests skip the business layer and filter the cached wrappers by
                    // product id. The ordering repeats the first branch's keys and adds the
                    // numeric value of Type.Type as a final tie-breaker. result is reassigned
                    // here, so the method returns this new list rather than the one created before
                    // scheduling.
                    var allItems = _actualOrderItems.Values.ToList();

                    result = allItems
                        .Where(x => x.BlEditableOrderItem.Product.ProductInternalId == product.ProductInternalId)
                        .OrderBy(x => GetTypeSequenceNumber(x.BlEditableOrderItem.Type))
                        .ThenBy(x => GetTypeName(x.BlEditableOrderItem.Type))
                        .ThenBy(x => GetTypeInternalId(x.BlEditableOrderItem.Type))
                        .ThenBy(x => (int) x.BlEditableOrderItem.Type.Type)
                        .ToList();
                }
            });

            return result;
        }
        #endregion
    }
}
