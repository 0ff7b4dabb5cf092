/*
 * Wraps a business-layer order product inside an editable order draft and gives async access to
 * draft-dependent data: flags, base price and label, unit of measurement, product information,
 * general info fields, quotas and additional info. Most getters ask the draft's Configuration and
 * return null when no draft is set. Work that reads the business layer runs through
 * CustomTaskScheduler.Schedule, and change notifications are posted to the UI context through
 * ApplicationSessionContext. Additional info is loaded once into a cached list of groups and later
 * refreshed in place, using the order item last passed in as context. Subclasses supply identity,
 * type, ordered state and how returnable items are added, and a semaphore serialises the
 * ordered-state checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.ApplicationLayer.GeneralInfo;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Products.Quota;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Infrastructure;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Abstract base for order products. Equality comes from the UniqueIdentifier that each
    /// subclass provides.
    /// </summary>
    public abstract class OrderProduct : Product, IProductInformationData
    {
        #region Event

        /// <summary>
        /// Raised on the UI context by HandleIsOrderedChanged, only when the freshly computed
        /// ordered state differs from the last one reported.
        /// </summary>
        public event EventHandler<IsOrderedChangedEventArgs> IsOrderedChanged;
        public event EventHandler ProductInformationChanged;
        public event EventHandler BasePriceLabelAndValueChanged;
        /// <summary>
        /// Carries the order item last stored for additional info as its argument, which may be
        /// null.
        /// </summary>
        public event EventHandler<EditableOrderItem> AdditionalProductInfoWithOrderItemChanged;
        /// <summary>
        /// Raised by HandleCampaignOrderItemsChanged, before the ordered state is re-evaluated.
        /// </summary>
        public event EventHandler CampaignOrderItemsChanged;

        #endregion

        /// <summary>
        /// Same constructor argument as _product, typed as the order product so its ProductQuotas
        /// can be reached.
        /// </summary>
        protected Ixritec.BusinessLayer.Documents.Orders.OrderProduct BlOrderProduct { get; }
        public abstract string UniqueIdentifier { get; }
        public abstract OrderProductType Type { get; }

        /// <summary>
        /// Typed as the general product and used for price, ids, ST data and configuration calls.
        /// </summary>
        private readonly BusinessLayer.Products.Product _product;
        private readonly GenInfoFieldRepository          _genInfoFieldRepository;
        /// <summary>
        /// Created with a count of 1, so it works as an async lock around HandleIsOrderedChanged.
        /// </summary>
        private readonly SemaphoreSlim                   _semaphoreSlim;
        protected        EditableOrderDraft              _editableOrderDraft;
        private          Ixritec.BusinessLayer.SalesTeams.SalesTeam _salesTeam;
        /// <summary>
        /// Cache of additional info groups. It stays null until GetAdditionalInfoPrivateAsync runs
        /// with a draft, and while null UpdateAdditionalProductInfo raises its event without
        /// comparing values.
        /// </summary>
        private          List<OrderProductAdditionalInfoGroup> _allOrderProductAdditionalInfos;
        /// <summary>
        /// Its OrderItemInternalId is passed to every additional info configuration call. It is set
        /// by GetAdditionalInfoAsync and by UpdateAdditionalProductInfo(item) when that item is
        /// non-null.
        /// </summary>
        private          EditableOrderItem                     _editableOrderItemForAdditionalInfo;

        /// <summary>
        /// Holds the presenter from the latest GetGenInfoFieldsAsync call; only that presenter
        /// keeps the FieldsSaved subscription.
        /// </summary>
        private      EditableFieldsPresenter _editableFieldsPresenter;
        /// <summary>
        /// Stays null until GetProductQuotaPresenter is called, so delivery-date and quantity
        /// notifications are dropped before then.
        /// </summary>
        private      ProductQuotaPresenter   _productQuotaPresenter;
        /// <summary>
        /// Null means no state has been reported yet, so the first check with subscribers always
        /// counts as a change.
        /// </summary>
        protected    bool?                   _isOrdered;
        protected bool _isDispose;
        /// <summary>
        /// editableOrderDraft must not be null, because its BlOrderDraft is read at once for the
        /// sales team.
        /// </summary>
        internal OrderProduct(Ixritec.BusinessLayer.Documents.Orders.OrderProduct product,
                              EditableOrderDraft                                  editableOrderDraft
        )
            : base(product)
        {
            _product         = product;
            _editableOrderDraft = editableOrderDraft;
            // The sales team is read once and used for the customer product id and ST data.
            _salesTeam = editableOrderDraft.BlOrderDraft.SalesTeam;
            _isDispose = false;
            _genInfoFieldRepository                    = new GenInfoFieldRepository();
            BlOrderProduct                             = product;
            // An initial count of 1 lets only one HandleIsOrderedChanged run at a time.
            _semaphoreSlim                             = new SemaphoreSlim(1);
        }

        public async Task<bool> GetIsOrdered()
        {
            // Ordered state is defined by the subclass through IsOrderedAsync.
            return await IsOrderedAsync();
        }

        public async Task<ProductSTData> GetOrderProductSTDataAsync()
        {
            ProductSTData result = null;

            // result is assigned inside the scheduled work and read only after that work has been
            // awaited. It stays null when there is no draft.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_editableOrderDraft != null)
                {
                    result = GetProductSTData();
                }
            });

            return result;
        }

        public async Task<ProductPackage> GetUnitOfMeasurementAsync()
        {
            // The configuration's unit wins. The product's default package is used only when the
            // configuration returns null.
            ProductPackage conf = await _editableOrderDraft.Configuration.GetUnitOfMeasurementAsync(_product);
            if (conf == null)
                conf = await GetDefaultPackageAsync();

            return conf;
        }

        public async Task<CollectionPresenter<OrderProductFlag>> GetAvailableFlagsAsync()
        {
            CollectionPresenter<OrderProductFlag> result = null;

            if (_editableOrderDraft != null)
            {
                // Flags are requested for the current culture and copied into a list, so the
                // presenter holds a fixed snapshot.
                List<OrderProductFlag> flagItems =
                    (await _editableOrderDraft.Configuration.GetProductFlagsAsync(this, CurrentCulture.Instance.Get()))
                    .ToList();

                result = new CollectionPresenter<OrderProductFlag>(flagItems);
            }

            return result;
        }

        public virtual async
        Task<CollectionPresenter<OrderProductAdditionalInfo>> GetAdditionalInfoAsync(IAdditionalInfoFormater additionalInfoFormater, EditableOrderItem editableOrderItem)
        {
            // Stored before loading, so both the first load and later refreshes use this item's
            // internal id.
            _editableOrderItemForAdditionalInfo = editableOrderItem;
            return await GetAdditionalInfoPrivateAsync(additionalInfoFormater);
        }

        public async Task<CollectionPresenter<OrderProductInformation>> GetProductInformationAsync()
        {
            CollectionPresenter<OrderProductInformation> productInformation = null;

            if (_editableOrderDraft != null)
            {
                productInformation = await _editableOrderDraft.Configuration.GetOrderProductInformation(this);
            }

            return productInformation;
        }

        public async Task<string> GetBasePriceValueAsync(IBasePriceFormater basePriceFormater)
        {
            string result = null;
            if (_editableOrderDraft != null)
            {
                // A value from the configuration takes precedence over the computed base price
                // below.
                string priceValue = await _editableOrderDraft.Configuration.GetOrderProductBasePriceValueAsync(
                                                                                                               this,
                                                                                                               basePriceFormater,
                                                                                                               CurrentCulture
                                                                                                                  .Instance.Get()
                                                                                                              );
                result = priceValue;
                // The pricing date is fetched even when the configuration already returned a
                // value.
                var pricingDate = await _editableOrderDraft.GetPricingDateAsync();
                await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       // Because ?? short-circuits, GetBasePrice runs only
                                                       // when the configuration gave null. For example,
                                                       // "12.50" from the configuration is returned as is,
                                                       // while null leads to pricing the product for the
                                                       // draft's customer, wholesaler, pricing date and
                                                       // sales team and formatting that price.
                                                       result = result
                                                                ?? basePriceFormater.GetValueForPrice(_product.GetBasePrice(
                                                                 _editableOrderDraft.BlOrder.Customer,
                                                                 _editableOrderDraft.BlOrderDraft.Wholesaler,
                                                                 pricingDate,
                                                                 _editableOrderDraft.BlOrderDraft.SalesTeam));
                                                   }    
                                                  );
            }

            return result;
        }

        public async Task<string> GetBasePriceLabelAsync()
        {
            string priceLabel = null;
            if (_editableOrderDraft != null)
            {
                priceLabel =
                    await _editableOrderDraft.Configuration.GetOrderProductBasePriceLabelAsync(this,
                                                                                               CurrentCulture.Instance
                                                                                                             .Get());
            }

            return priceLabel;
        }
        public async Task<EditableFieldsPresenter> GetGenInfoFieldsAsync()
        {
            // The local copy is returned so the caller gets the presenter built in this call.
            EditableFieldsPresenter editableFieldsPresenter = null;
            // Detaching the old presenter stops saves on it from triggering base price handling
            // after it has been replaced.
            if (_editableFieldsPresenter != null){
                _editableFieldsPresenter.FieldsSaved -= HandleOnEditableFieldsPresenterOnFieldsSaved;
            }
            _editableFieldsPresenter = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // General info for this product is taken from the draft, loaded sorted by group
                // and then by order position, and grouped by the repository.
                GenInfoCollection genInfoCollection = _editableOrderDraft
                                                      .BlOrderDraft.GetGenInfoPerProduct(BlProduct);
                genInfoCollection.LoadItems(new GenInfoCollectionFilterBuilder(),
                                            new [] { GenInfoSorting.Group, GenInfoSorting.OrderPosition }
                                           );
                CollectionPresenter<FieldGroup> genInfoGroups =
                    _genInfoFieldRepository.GetGenInfoGroups(genInfoCollection, false);

                _editableFieldsPresenter =
                    new EditableOrderProductFieldsPresenter(genInfoGroups, this);

                editableFieldsPresenter = _editableFieldsPresenter;
                // Subscribed only after the new presenter is stored, so UnhookEvents can later
                // remove the same subscription.
                _editableFieldsPresenter.FieldsSaved += HandleOnEditableFieldsPresenterOnFieldsSaved;
            });

            return editableFieldsPresenter;
        }

        public ProductQuotaPresenter GetProductQuotaPresenter()
        {
            // Each call builds a new presenter that replaces the previous one, and only the newest
            // receives delivery-date and quantity notifications.
            _productQuotaPresenter = new ProductQuotaPresenter(BlOrderProduct.ProductQuotas);

            return _productQuotaPresenter;
        }

        #region Events

        /// <summary>
        /// Runs after general info fields are saved. It asks which inputs the custom base price
        /// depends on and acts on two of them independently, so both actions can happen: it raises
        /// the base price change when general info matters, and forwards a delivery-date change to
        /// the quota presenter when delivery date matters.
        /// </summary>
        private async void HandleOnEditableFieldsPresenterOnFieldsSaved(object sender, EventArgs e)
        {
            IEnumerable<CustomBasePriceDepends> customBasePriceDepends =
                    await _editableOrderDraft.Configuration.GetBasePriceDepends(this);

            if (customBasePriceDepends.Contains(CustomBasePriceDepends.OrderProductGeneralInfo))
            {
                RaiseBasePriceLabelAndValueChangedEvent();
            }

            if (customBasePriceDepends.Contains(CustomBasePriceDepends.DeliveryDate))
            {
                OnDeliveryDateWasChanged();
            }
        }

        #endregion

        #region IProductInformationData

        /// <summary>
        /// Explicit interface members expose the product and its customer and wholesaler ids to
        /// configuration code.
        /// </summary>
        BusinessLayer.Products.Product IProductInformationData.BlProduct => _product;

        string IProductInformationData.CustomerOrderProductId => GetCustomerOrderProductId();

        string IProductInformationData.WholesalerOrderProductId => GetWholesalerOrderProductId();

        #endregion

        internal virtual void Dispose()
        {
            // The flag is set before events are unhooked.
            _isDispose = true;
            UnhookEvents();
        }

        internal void Add(EditableOrderItem editableOrderItem)
        {
            AddReturnableOrderItem(editableOrderItem);
        }

        protected abstract void AddReturnableOrderItem(EditableOrderItem editableOrderItem);
        protected abstract Task<bool> IsOrderedAsync();

        /// <summary>
        /// The base version only detaches the general info presenter, and overrides can detach
        /// more.
        /// </summary>
        protected virtual void UnhookEvents()
        {
            if (_editableFieldsPresenter != null)
            {
                _editableFieldsPresenter.FieldsSaved -= HandleOnEditableFieldsPresenterOnFieldsSaved;
            }
        }

        internal void OnDeliveryDateWasChanged()
        {
            // Forwarded only when a quota presenter exists.
            _productQuotaPresenter?.OnDeliveryDateWasChanged();
        }
        internal void OnQuantityOrUnitWasChanged()
        {
            _productQuotaPresenter?.OnQuantityOrUnitWasChanged();
        }

        /// <summary>
        /// Returns null when there is no draft or the draft has no wholesaler.
        /// </summary>
        internal string GetWholesalerOrderProductId()
        {
            string wholesalerOrderProductId = null;

            if (_editableOrderDraft != null)
            {
                BusinessLayer.Customers.Customer wholesaler = _editableOrderDraft.BlOrderDraft.Wholesaler;

                if (wholesaler != null)
                {
                    wholesalerOrderProductId = _product.GetWholesalerProductId(wholesaler);
                }
            }

            return wholesalerOrderProductId;
        }

        internal string GetCustomerOrderProductId()
        {
            // Unlike the wholesaler id, this reads the draft without a null check.
            return _product.GetCustomerProductId(_editableOrderDraft.BlOrderDraft.Customer, _salesTeam);
        }

        internal ProductSTData GetProductSTData()
        {
            return ProductSTData.Create(_product.GetSTData(_salesTeam));
        }

        /// <summary>
        /// Two OrderProduct instances are equal when their UniqueIdentifier strings match, even if
        /// they are different subclasses. Null and any other type give false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj is OrderProduct product)
            {
                result = UniqueIdentifier == product.UniqueIdentifier;
            }

            return result;
        }

        protected virtual void OnProductInformationChanged()
        {
            ProductInformationChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnBasePriceLabelAndValueChanged()
        {
            BasePriceLabelAndValueChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseProductInformationChangedEvent()
        {
            // Posted rather than invoked directly, so handlers run on the UI context instead of
            // the calling thread.
            ApplicationSessionContext.Instance.PostInUiContext(OnProductInformationChanged);
        }

        internal void RaiseBasePriceLabelAndValueChangedEvent()
        {
            ApplicationSessionContext.Instance.PostInUiContext(OnBasePriceLabelAndValueChanged);
        }

        /// <summary>
        /// Keeps only entries whose item type has the same internal id as orderItemType, and drops
        /// entries without an item type. For example, with id 5 only entries typed 5 remain.
        /// Filtering runs on the scheduler, and the presenter is built after it finishes.
        /// </summary>
        protected async
        Task<CollectionPresenter<HistoricalProductOrderData>>
        GetHistoricalOrderDataFilteredByOrderItemType(CodelistItem               orderItemType,
                                                      IEnumerable<HistoricalProductOrderData> historicalProductOrderDatas)
        {
            var filteredHistoricalDatas = new List<HistoricalProductOrderData>();
            await CustomTaskScheduler.Schedule(() =>
                                               {
                                                   foreach (HistoricalProductOrderData hd in historicalProductOrderDatas)
                                                   {
                                                       if (hd.BlHistoricalProductOrderedQuantity.ItemType != null &&
                                                           hd.BlHistoricalProductOrderedQuantity.ItemType.CodelistItemInternalId
                                                           == orderItemType.CodelistItemInternalId)
                                                       {
                                                           filteredHistoricalDatas.Add(hd);
                                                       }
                                                   }
                                               });
            return new CollectionPresenter<HistoricalProductOrderData>(filteredHistoricalDatas);
        }

        /// <summary>
        /// Does nothing without a subscriber. Otherwise it refreshes document-related additional
        /// info item by item and stops at the first change it detects. It then notifies on the UI
        /// context with the stored order item when a change was found or nothing had been loaded
        /// yet.
        /// </summary>
        internal async Task UpdateAdditionalProductInfo()
        {
            EventHandler<EditableOrderItem> handlerWithOrderItem = AdditionalProductInfoWithOrderItemChanged;

            if (handlerWithOrderItem != null)
            {
                bool isAdditionalInfoChanged = false;

                if (_allOrderProductAdditionalInfos != null)
                {
                    // Copied into a list so the groups are fixed before items are refreshed.
                    List<OrderProductAdditionalInfoGroup> docInfos =
                        _allOrderProductAdditionalInfos
                            .Where(additionalInfo => additionalInfo.IsDocumentRelated)
                            .ToList();
                    foreach (OrderProductAdditionalInfoGroup docInfo in docInfos)
                    {
                        // Iterates a copy, because a built-in refresh can replace a group's
                        // AdditionalInfos during the loop.
                        foreach (OrderProductAdditionalInfo product in docInfo.AdditionalInfos.ToList())
                        {
                            if (product is CustomOrderProductAdditionalInfo customProductInfo)
                            {
                                string previousValue = product.Value;
                                await _editableOrderDraft.Configuration.UpdateOrderProductAdditionalInfo(this,
                                                                                         _editableOrderItemForAdditionalInfo?.OrderItemInternalId,
                                                                                         CurrentCulture.Instance.Get(),
                                                                                         customProductInfo);

                                // A custom item counts as changed when its Value differs before
                                // and after the configuration update, for example "3" becoming
                                // "4". Items after it are not refreshed in this pass.
                                if (previousValue != product.Value)
                                {
                                    isAdditionalInfoChanged = true;
                                    break;
                                }
                            }
                            else
                            {
                                // Every item that is not custom is cast to the built-in type.
                                if (await UpdateBuiltInProductAdditionalInfoAsync(this, (BuildInOrderProductAdditionalInfo) product))
                                {
                                    isAdditionalInfoChanged = true;
                                    break;
                                }
                            }
                        }

                        if (isAdditionalInfoChanged)
                        {
                            // Leaves the group loop too, so one change ends the whole scan.
                            break;
                        }
                    }
                }

                // A null cache means subscribers have no values yet, so they are told to load.
                if (_allOrderProductAdditionalInfos == null || isAdditionalInfoChanged)
                {
                    ApplicationSessionContext.Instance.PostInUiContext(
                                                                       () =>
                                                                       {
                                                                           handlerWithOrderItem.Invoke(
                                                                            this,
                                                                            _editableOrderItemForAdditionalInfo);
                                                                       }
                                                                      );
                }
            }
        }

        /// <summary>
        /// Compares each cached built-in group of this item's type with freshly computed defaults.
        /// If any of them differs according to the group's Equals, all matching groups get the
        /// default AdditionalInfos. Returns false when the cache is null, no group matches, or
        /// every group equals the defaults.
        /// </summary>
        private async Task<bool> UpdateBuiltInProductAdditionalInfoAsync(OrderProduct product,
                                                                              BuildInOrderProductAdditionalInfo originalProductAdditionalInfo
        )
        {
            bool wasChanged = false;
            if (_allOrderProductAdditionalInfos != null)
            {
                // call to get default built in information
                OrderProductAdditionalInfoGroup defaultInfo =
                    await _editableOrderDraft.Configuration.GetBuildInProductAdditionalInfoAsync(
                                                                                                 originalProductAdditionalInfo
                                                                                                    .Type
                                                                                                    .ToString(),
                                                                                                 originalProductAdditionalInfo
                                                                                                    .AdditionalProperties,
                                                                                                 product,
                                                                                                 originalProductAdditionalInfo
                                                                                                    .Formatter);

                // Groups are matched on their identifier against the type name, ignoring case, so
                // "Stock" matches "STOCK".
                List<OrderProductAdditionalInfoGroup> updateInfos =
                    _allOrderProductAdditionalInfos
                       .Where(x => x.IsBuiltIn
                                   && x.Identifier.Equals(originalProductAdditionalInfo.Type.ToString(),
                                                          StringComparison.OrdinalIgnoreCase))
                       .ToList();

                foreach (OrderProductAdditionalInfoGroup current in updateInfos)
                {
                    if (!current.Equals(defaultInfo))
                    {
                        wasChanged = true;
                        break;
                    }
                }

                if (wasChanged)
                {
                    foreach (OrderProductAdditionalInfoGroup current in updateInfos)
                    {
                        // Every matching group receives the same list instance from the defaults.
                        current.AdditionalInfos = defaultInfo.AdditionalInfos;
                    }
                }
            }

            return wasChanged;
        }

        /// <summary>
        /// The first call with a draft loads and caches all groups. Later calls refresh the
        /// document-related groups in place. Both paths return the flattened items that have a
        /// non-null Value.
        /// </summary>
        private async
        Task<CollectionPresenter<OrderProductAdditionalInfo>> GetAdditionalInfoPrivateAsync(IAdditionalInfoFormater additionalInfoFormater)
        {
            CollectionPresenter<OrderProductAdditionalInfo> additionalInfos = null;

            if (_editableOrderDraft != null)
            {
                if (_allOrderProductAdditionalInfos == null)
                {
                    _allOrderProductAdditionalInfos =
                        await _editableOrderDraft.Configuration.GetOrderProductAdditionalInfoAsync(this,
                                                                                   _editableOrderItemForAdditionalInfo?.OrderItemInternalId,
                                                                                   CurrentCulture.Instance.Get(),
                                                                                   additionalInfoFormater);
                }
                else
                {
                    IEnumerable<OrderProductAdditionalInfoGroup> docInfos =
                        _allOrderProductAdditionalInfos
                           .Where(additionalInfo => additionalInfo.IsDocumentRelated);
                    foreach (OrderProductAdditionalInfoGroup docInfo in docInfos)
                    {
                        foreach (OrderProductAdditionalInfo product in docInfo.AdditionalInfos.ToList())
                        {
                            if (product is CustomOrderProductAdditionalInfo customProductInfo)
                            {
                                // Custom items are updated in place by the configuration, and the
                                // loop moves on to the next item.
                                await _editableOrderDraft.Configuration.UpdateOrderProductAdditionalInfo(this,
                                                                                         _editableOrderItemForAdditionalInfo?.OrderItemInternalId,
                                                                                         CurrentCulture.Instance.Get(),
                                                                                         customProductInfo);
                                continue;
                            }

                            // A built-in item refreshes every built-in group of its type, and the
                            // loop then leaves this group, so items after it in the same group are
                            // not visited.
                            await UpdateBuiltInProductAdditionalInfoAsync(this,(BuildInOrderProductAdditionalInfo)product);
                            break;
                        }
                    }
                }

                // Flattens all groups and drops items whose Value is null. For example, groups [A
                // "x", B null] and [C "y"] yield A and C.
                additionalInfos =
                    new CollectionPresenter<OrderProductAdditionalInfo>(_allOrderProductAdditionalInfos
                    .SelectMany(x => x.AdditionalInfos.ToList()).Where(additionalInfo => additionalInfo.Value != null)
                    .ToList());
            }

            return additionalInfos;
        }

        /// <summary>
        /// Concurrent calls wait on the semaphore and run one after another. _isOrdered is updated
        /// only when the event is raised. For example, with a subscriber: null then true raises
        /// true, a later false raises false, and another false raises nothing.
        /// </summary>
        internal async Task HandleIsOrderedChanged()
        {
            await _semaphoreSlim.WaitAsync();

            try
            {
                bool? previousIsOrdered = _isOrdered;
                bool isOrdered = await GetIsOrdered();
                EventHandler<IsOrderedChangedEventArgs> handler = IsOrderedChanged;

                if (IsOrderedChanged != null && isOrdered != previousIsOrdered)
                {
                    _isOrdered = isOrdered;
                    // The identifier is copied before posting, so the posted callback uses the
                    // value read at this moment.
                    string uniqueIdentifier = string.Copy(UniqueIdentifier);
                    ApplicationSessionContext.Instance.PostInUiContext(() =>
                                                                       {
                                                                           // Uses the handler captured earlier, so the
                                                                           // subscribers present at check time are the ones
                                                                           // invoked.
                                                                           handler.Invoke(this,
                                                                         new IsOrderedChangedEventArgs(
                                                                          uniqueIdentifier,
                                                                          isOrdered));
                                                                       });
                }
            }
            finally
            {
                // Released in finally, so an exception from IsOrderedAsync does not leave later
                // calls waiting.
                _semaphoreSlim.Release();
            }
        }

        internal async Task HandleCampaignOrderItemsChanged()
        {
            // Captured once, so the posted callback invokes the subscribers present now.
            EventHandler handler = CampaignOrderItemsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                                                                   () =>
                                                                   {
                                                                       handler.Invoke(this, EventArgs.Empty);
                                                                   }
                                                                  );
            }

            // Ordered state is re-evaluated after the campaign notification has been posted.
            await HandleIsOrderedChanged();
        }

        protected async Task UpdateAdditionalProductInfo(EditableOrderItem editableOrderItem)
        {
            // A null item keeps the previously stored order item as context.
            if (editableOrderItem != null)
            {
                _editableOrderItemForAdditionalInfo = editableOrderItem;
            }

            await UpdateAdditionalProductInfo();
        }
    }
}
