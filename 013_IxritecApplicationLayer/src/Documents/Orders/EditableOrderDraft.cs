/*
 * EditableOrderDraft wraps a business-layer order draft so the application layer can edit it. The
 * constructor subscribes to the draft's payment-term and item events, keeps the customer, sales
 * team and save, revert and creation callbacks, and sets up item caches and a default product
 * sort. Simple properties read straight through to the draft. The async getters run their work
 * through CustomTaskScheduler and wrap business objects in application-layer types. Many of them
 * cache the wrapped value together with an IsLoaded flag, so the draft is read only once per
 * value.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Threading.Tasks;
    using BusinessLayer;
    using Campaigns;
    using Codelists;
    using Configurations;
    using Configurations.OrderListItem;
    using Configurations.OrderScreenFlow;
    using Core;
    using Core.Attributes;
    using Core.Presenters;
    using Customers;
    using Data;
    using Filters;
    using RapidOrderTaking;
    using BusinessLayer.Documents.Orders;
    using BusinessLayer.Products;
    using Activities;
    using Core.Fields;
    using OperationLogs;
    using PaymentTerms;
    using Products;
    using Users;
    using SalesTeams;
    using Core.AyncSupport;
    using BusinessLayer.Users;

    public partial class EditableOrderDraft : Order, IDisposable
    {
        private readonly Ixritec.BusinessLayer.Documents.Orders.OrderDraft _orderDraft;
        private readonly Ixritec.BusinessLayer.Customers.Customer _customer;
        private readonly Ixritec.BusinessLayer.SalesTeams.SalesTeam _salesTeam;
        /// <summary>
        /// A plain object with no state of its own; nothing in this part of the class reads it.
        /// </summary>
        private readonly object _createAllowedApplicableManualDiscountsTask = new object();
        private readonly OrderConfigurationAndCustomizationError _configurationAndCustomizationError;
        private Func<Task> _revertChangesDraft;
        private Func<FinalOrder, Task> _saveFinalOrderExecuted;
        private Func<OrderDraft, bool, Task> _saveOrderDraftExecuted;
        private readonly RapidOrderTaking.RapidOrderTaking _rapidOrderTaking;
        /// <summary>
        /// Keyed by an int that identifies the item. The same instance is exposed through
        /// ActualOrderItems, so callers that change that property change this cache.
        /// </summary>
        private readonly Dictionary<int, EditableOrderItem> _actualOrderItems;
        private readonly OrderProductsCache _orderProductsCache;
        private readonly List<int> _productOrderItemLoaded;
        /// <summary>
        /// Created in the constructor as a fresh object and never replaced, because the field is
        /// readonly.
        /// </summary>
        private readonly object _syncKey;
        private readonly bool _someProductsRemovedBasedOnInitialSet;
        private readonly bool _isOutsideActivity;
        private readonly List<TaskCompletionSource<bool>> _allowedApplicableManualDiscountsTasks;
        private readonly List<EditableOrderItem> _orderItemsToDispose;
        private readonly ApplicableManualDiscountFactory _applicableManualDiscountFactory;
        private readonly ValueComparer _valueComparer;
        private readonly bool _allowScaCusProdCodes;
        private OrderProductSortingBuilder _productSorting;
        private Action<OrderDraft> _orderDraftCreated;
        private bool _externalPricingSuccessfullyFinished;
        private List<OrderValidationResult<OrderValidationFailure>> _failedValidations;
        private ProductCollectionFilterBuilder _filterBuilder;
        private ProductCollectionFilterBuilder _sourceFilterBuilder;
        private OrderProductListPresenter _availableProducts;
        private OrderProductListPresenter _orderedProducts;
        private OrderProductListPresenter _sourceProducts;
        private bool? _isAnyProductListedAtCustomer;
        private bool _isAnyFilterActive;
        /// <summary>
        /// These completion sources hold in-flight results for applicable manual discounts and
        /// external pricing. They let callers await a result that another step of the order flow
        /// supplies later.
        /// </summary>
        private TaskCompletionSource<CollectionPresenter<ApplicableManualDiscount>> _getApplicableManualDiscountsTask;
        private TaskCompletionSource<ExternalPricingResult> _getExternalPricingResultTask;
        private EditableOrderDraftConfiguration _editableOrderDraftConfiguration;
        private Ixritec.BusinessLayer.Documents.Orders.OrderValidation _orderValidationResult;
        private CodelistItem _filterOrderItemType;
        private ValidationResultFilterType? _filterValidationResultType;
        private bool _wasFilterSet;
        private Ixritec.BusinessLayer.Documents.Orders.Order _sourceOrder;
        private string _fulltextSearch;
        private OrderBarcodeProcessor _barcodeProcessor;
        private bool _automaticValidation = true;
        private Ixritec.ApplicationLayer.Customers.Customer _wholesaler;
        private ICustomerInfo _billTo;
        private ICustomerInfo _shipTo;
        private ICustomerInfo _payer;
        private OneTimeCustomer _oneTimeCustomer;
        private CodelistItem _codelistItem1;
        private CodelistItem _codelistItem2;
        private CodelistItem _codelistItem3;
        private CodelistItem _codelistItem4;
        private CodelistItem _codelistItem5;
        private CodelistItem _codelistItem6;
        private PaymentTerm _paymentTerm;
        /// <summary>
        /// Each IsLoaded flag pairs with the cached field of the same name above. Once a flag is
        /// true, its getter returns the cached value without reading the draft again, even when
        /// that value is null.
        /// </summary>
        private bool _wholesalerIsLoaded;
        private bool _billToIsLoaded;
        private bool _shipToIsLoaded;
        private bool _payerIsLoaded;
        private bool _oneTimeCustomerIsLoaded;
        private bool _codelistItem1IsLoaded;
        private bool _codelistItem2IsLoaded;
        private bool _codelistItem3IsLoaded;
        private bool _codelistItem4IsLoaded;
        private bool _codelistItem5IsLoaded;
        private bool _codelistItem6IsLoaded;
        private bool _paymentTermIsLoaded;
        private bool? _hasAnyRelatedPayer;
        private bool? _hasAnyRelatedBillTo;
        private bool? _hasAnyRelatedShipTo;
        private TaskCompletionSource<bool> _waitForInternalPricingFinishedTaskCompletionSource;
        private CampaignProductFilter _campaignProductFilter;
        private WholesalerListingProductFilter _wholesalerListingProductFilter;
        private int _campaignFilterProductFilterIndex;
        private CollectionPresenter<OrderProductFilterBase> _currentGetFilters;
        private IEnumerable<OrderProductFilterBase> _currentSetFilters;
        private bool _nullValueInDeliveryDateChanged;
        private EditableFieldsPresenter _editableFieldsPresenter;

        private List<string> _orderedItemsIds;
        /// <summary>
        /// Starts as an empty list in the constructor. Callers reach it through the internal
        /// property of the same name and change it in place.
        /// </summary>
        private List<string> _manuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache;
        private FinalOrder _finalOrderForEdit;
        private Tuple<OrderProductCollection, List<int>, OrderProductCollection> _allAvailableProductCollection;

        /// <summary>
        /// The constructor passes the business draft to the Order base first. It then wires events,
        /// stores collaborators and builds the internal caches. It calls no data loading, so every
        /// wrapped value is loaded later by the async getters on first use.
        /// </summary>
        internal EditableOrderDraft(
            Ixritec.BusinessLayer.Documents.Orders.OrderDraft orderDraft, 
            Ixritec.BusinessLayer.Customers.Customer customer, 
            Ixritec.BusinessLayer.SalesTeams.SalesTeam salesTeam,
            Action<OrderDraft> orderDraftCreated,
            OrderConfigurationAndCustomizationError configurationAndCustomizationError,
            Func<FinalOrder, Task> saveFinalOrderExecuted,
            Func<OrderDraft, bool, Task> saveOrderDraftExecuted,
            Func<Task> revertChangesDraft,
            Ixritec.BusinessLayer.Documents.Orders.Order sourceOrder,
            bool someProductsRemovedBasedOnInitialSet,
            bool isOutsideActivity,
            OrderMode orderMode,
            FinalOrder finalOrderForEdit,
            bool isScanCusProdCodesAllowed)
            : base(orderDraft)
        {
            this._syncKey = new object();
            this._orderDraft = orderDraft;

            // These handlers are attached right after _orderDraft is set. At that point
            // _actualOrderItems, the caches and the discount lists are still null. A handler that
            // ran during construction would see that half-built state.
            this._orderDraft.PaymentTermRefreshNeeded += BlOrderDraftOnPaymentTermChanged;
            this._orderDraft.ItemChanged += this.HandleOnOrderDraftOnItemChanged;
            this._orderDraft.ItemAdded += this.HandleOnOrderDraftOnItemAdded;

            this._customer = customer;
            this._salesTeam = salesTeam;
            this._orderDraftCreated = orderDraftCreated;
            this._configurationAndCustomizationError = configurationAndCustomizationError;

            this._saveFinalOrderExecuted = saveFinalOrderExecuted;
            this._saveOrderDraftExecuted = saveOrderDraftExecuted;
            this._revertChangesDraft = revertChangesDraft;

            // Each editor gets its own RapidOrderTaking instance. It is built from the
            // session-wide Excel workbook factory held by ApplicationSessionContext.Instance.
            this._rapidOrderTaking = new RapidOrderTaking.RapidOrderTaking(ApplicationSessionContext.Instance.ExcelWorkbookFactory);
            this._actualOrderItems = new Dictionary<int, EditableOrderItem>();
            this._productOrderItemLoaded = new List<int>();
            this._orderProductsCache = new OrderProductsCache();

            this._productSorting = new OrderProductSortingBuilder();
            // The default sort is product name ascending. _productSorting is not readonly, so
            // other code can replace this builder later.
            this._productSorting.AddSortingByProductName(Ixritec.BusinessLayer.Infrastructure.SortingDirection.Ascending);

            this._sourceOrder = sourceOrder;
            this._someProductsRemovedBasedOnInitialSet = someProductsRemovedBasedOnInitialSet;
            this._isOutsideActivity = isOutsideActivity;

            // Pricing events are hooked once _orderDraft is set. This runs before the discount
            // task list and the discount factory are created.
            this.HookPricingEvents();
            this._allowedApplicableManualDiscountsTasks = new List<TaskCompletionSource<bool>>();
            this._orderItemsToDispose = new List<EditableOrderItem>();
            this._applicableManualDiscountFactory = new ApplicableManualDiscountFactory();
            this._valueComparer = new ValueComparer();

            // OrderMode has only a getter, so this constructor is the one place where it gets a
            // value.
            this.OrderMode = orderMode;
            this._manuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache = new List<string>();

            _finalOrderForEdit = finalOrderForEdit;
            // The scan flag is stored here and first used when OrderBarcodeScanner builds its
            // processor.
            _allowScaCusProdCodes = isScanCusProdCodesAllowed;
        }

        public event EventHandler<CollectionItemAddEventArgs<OrderMailNotificationRecipient>> OrderMailNotificationRecipientAdded;

        public event EventHandler<CollectionItemRemoveEventArgs<OrderMailNotificationRecipient>> OrderMailNotificationRecipientRemoved;

        public event EventHandler ValidationStatusChanged;

        public event EventHandler FailedValidationsChanged;

        public event EventHandler TotalValuesChanged;

        public event EventHandler ApplicableManualDiscountsChanged;

        public event EventHandler AvailableProductsChanged;

        public event EventHandler OrderedProductsChanged;

        public event EventHandler SourceProductsChanged;

        public event EventHandler<CollectionItemAddEventArgs<OrderProductFilterBase>> OrderProductFilterAdded;

        public event EventHandler<CollectionItemRemoveEventArgs<OrderProductFilterBase>> OrderProductFilterRemoved;

        public event EventHandler PaymentTermRefreshNeeded;

        public event EventHandler<OrderedItemCountChangedEventArgs> OrderedItemsCountChanged;

        public event EventHandler<Campaigns.Campaign> AppliedCampaignChanged;

        /// <summary>
        /// Internal event that carries the changed EditableOrderItem as its argument, unlike the
        /// public events, which use plain EventArgs or collection arguments.
        /// </summary>
        internal event EventHandler<EditableOrderItem> OrderItemChanged;

        /// <summary>
        /// A settable marker, kept apart from the constructor arguments so it can be set after the
        /// object is built.
        /// </summary>
        internal bool IsCustomCopy { get; set; }

        internal OrderMode OrderMode { get; }
        internal BusinessLayer.Customers.Customer Customer => this._customer;

        internal Ixritec.BusinessLayer.SalesTeams.SalesTeam SalesTeam => this._salesTeam;


        /// <summary>
        /// The barcode processor is created lazily on first access and then reused. It reads the
        /// scanner mode and the hardware-keyboard quantity setting from GlobalSettings at that
        /// moment. A later change to those settings does not affect a processor that already
        /// exists.
        /// </summary>
        public OrderBarcodeProcessor OrderBarcodeScanner
        {
            get
            {
                if (this._barcodeProcessor == null)
                {
                    this._barcodeProcessor = new OrderBarcodeProcessor(this, ApplicationSessionContext.Instance.BarcodeScanner, ApplicationSessionContext.Instance.AudioPlayer, GlobalSettings.Current.GetBarcodeScannerMode(), GlobalSettings.Current.GetIsAllowedHwKeyboardToEnterQtyForOrders(), _allowScaCusProdCodes);
                }

                return this._barcodeProcessor;
            }
        }

        public OrderConfigurationAndCustomizationError ConfigurationAndCustomizationError => this._configurationAndCustomizationError;

        public DateTime? LastChangedDate => this._orderDraft.LastChangedDate;

        public int? TemplateInternalId => this._orderDraft.TemplateInternalId;

        public byte[] Signature => this._orderDraft.Signature;

        public bool AreSomeProductsRemovedBasedOnInitialSet => this._someProductsRemovedBasedOnInitialSet;

        /// <summary>
        /// A direct numeric cast from the business value. The application enum must keep the same
        /// underlying values as the draft's field, or states map to the wrong members.
        /// </summary>
        public ExternalPricingMode ExternalPricingMode => (ExternalPricingMode)this._orderDraft.ExternalPricingMode;

        /// <summary>
        /// Calls CheckExternalPricingState on every read and translates the business enum. Running,
        /// Canceling and FunctionalityUnavailable map one to one. Any other state, such as a
        /// finished run, falls through and returns None.
        /// </summary>
        public ExternalPricingState ExternalPricingState
        {
            get
            {
                var result = ExternalPricingState.None;
                var state = this._orderDraft.CheckExternalPricingState();

                switch (state)
                {
                    case BusinessLayer.Documents.Orders.ExternalPricingState.Running:
                        result = ExternalPricingState.Running;

                        break;
                    case BusinessLayer.Documents.Orders.ExternalPricingState.Canceling:
                        result = ExternalPricingState.Canceling;

                        break;
                    case BusinessLayer.Documents.Orders.ExternalPricingState.FunctionalityUnavailable:
                        result = ExternalPricingState.FunctionalityUnavailable;

                        break;
                }

                return result;
            }
        }

        public bool ExternalPricingSuccessfullyFinished
        {
            get
            {
                return this._externalPricingSuccessfullyFinished;
            }

            // Setting true raises the product-changed events before the flag is stored. Handlers
            // that read ExternalPricingSuccessfullyFinished during that call still see the old
            // value. Setting false stores the value and raises nothing.
            internal set
            {
                if (value)
                {
                    this.RaiseProductsChangedEvents();
                }

                this._externalPricingSuccessfullyFinished = value;
            }
        }

        public bool AutomaticValidation => this._automaticValidation;

        public string DeliveryRemark => this._orderDraft.DeliveryRemark;

        public string Identifier => this._orderDraft.Identifier;

        public string TemporaryOrderInternalId => this._orderDraft.TemporaryOrderInternalId;

        public string OrderPONumber => this._orderDraft.OrderPONumber;

        public string TextField => this._orderDraft.TextField;

        public int? IntegerField => this._orderDraft.IntegerField;

        /// <summary>
        /// These attributes declare at most 14 digits, 4 of them after the decimal point. For
        /// example, 1234567890.1234 fits, while 12345678901.1234 has 15 digits and does not.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => this._orderDraft.DecimalField;

        public string Note => this._orderDraft.Note;

        /// <summary>
        /// True only when the source order exists, already has an internal id and is an OrderDraft
        /// or a FinalOrder. A final order therefore also counts here. A source with a null internal
        /// id gives false even if its type matches.
        /// </summary>
        public bool SourceOrderIsDraft => this._sourceOrder != null
                                              && this._sourceOrder.OrderInternalId != null
                                              && (this._sourceOrder is Ixritec.BusinessLayer.Documents.Orders.OrderDraft ||
                                                  this._sourceOrder is Ixritec.BusinessLayer.Documents.Orders.FinalOrder);

        /// <summary>
        /// A pure type check. It ignores the internal id, unlike SourceOrderIsDraft.
        /// </summary>
        public bool SourceOrderIsTemplate => this._sourceOrder is Ixritec.BusinessLayer.Documents.Orders.OrderTemplate;

        /// <summary>
        /// Asks the draft for its delivery schedule permit on each read. Every value other than
        /// NotUsed counts as allowed.
        /// </summary>
        public bool IsAllowedDeliverySchedule => !this._orderDraft.DeliveryScheduleTypeOfPermit().Equals(BusinessLayer.Documents.Orders.DeliveryScheduleType.NotUsed);

        internal OrderProductsCache OrderProductsCache => this._orderProductsCache;

        internal Ixritec.BusinessLayer.Documents.Orders.OrderDraft BlOrderDraft => this._orderDraft;

        internal Ixritec.BusinessLayer.Documents.Orders.Order SourceOrder => this._sourceOrder;

        /// <summary>
        /// Calls GetEditableOrderDraftConfiguration on every access instead of reading
        /// _editableOrderDraftConfiguration. The two properties below go through the same call.
        /// </summary>
        internal EditableOrderDraftConfiguration Configuration => this.GetEditableOrderDraftConfiguration();

        internal OrderProductListPresenter AvailableProducts => this._availableProducts;

        internal OrderProductListPresenter OrderedProducts => this._orderedProducts;

        internal OrderProductListPresenter SourceProducts => this._sourceProducts;

        internal bool IsAutomaticallyBarcodeDefaultSelectionAllowed => this.Configuration.IsAllowedDefaultBarcodeProductSelection();
        internal bool IsPaymentTermEditable => this.Configuration.IsPaymentTermModificationAllowed();

        internal List<string> ManuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache => this._manuallyEnteredNotYetCreatedOrderProductItemsWithZeroQuantityCache;

        internal Dictionary<int, EditableOrderItem> ActualOrderItems => this._actualOrderItems;

        /// <summary>
        /// This method and the next three forward straight to the Configuration object and add no
        /// scheduling of their own.
        /// </summary>
        public async Task<OrderInitializationScreenType> GetOrderInitializationScreenTypeAsync()
        {
            return await this.Configuration.GetOrderInitializationScreenTypeAsync();
        }
        
        public async Task<OrderFinalizationScreenType> GetOrderFinalizationScreenTypeAsync()
        {
            return await this.Configuration.GetOrderFinalizationScreenTypeAsync();
        }
        
        public async Task<bool> GetDisplayOrderTotalValueIsAllowedAsync()
        {
            return await this.Configuration.GetDisplayOrderTotalValueIsAllowedAsync();
        }

        public async Task<bool> GetDisplayAppliedDiscountValueIsAllowedAsync()
        {
            return await this.Configuration.GetDisplayAppliedDiscountValueIsAllowedAsync();
        }

        /// <summary>
        /// First schedules SwitchActualConfigurationToDefaultConfigurationIfNecessary. Only after
        /// it completes does it read the list item configuration. This order makes the returned
        /// configuration reflect any switch that was made.
        /// </summary>
        public async Task<OrderProductListItemConfiguration> GetProductListItemConfigurationAsync()
        {
            await CustomTaskScheduler.Schedule(this.SwitchActualConfigurationToDefaultConfigurationIfNecessary);

            return await this.Configuration.GetProductListItemConfigurationAsync();
        }

        /// <summary>
        /// The mapping runs on CustomTaskScheduler, and the captured local is read after the await.
        /// If the draft returns a permit outside the three handled cases, the initial NotUsed is
        /// returned.
        /// </summary>
        public async Task<DeliveryScheduleType> GetDeliveryScheduleTypeAsync()
        {
            var deliveryScheduleType = DeliveryScheduleType.NotUsed;

            await CustomTaskScheduler.Schedule(() =>  
            {
                switch (this._orderDraft.DeliveryScheduleTypeOfPermit())
                {
                    case BusinessLayer.Documents.Orders.DeliveryScheduleType.NotUsed:
                    {
                        deliveryScheduleType = DeliveryScheduleType.NotUsed;

                        break;
                    }

                    case BusinessLayer.Documents.Orders.DeliveryScheduleType.AnyDate:
                    {
                        deliveryScheduleType = DeliveryScheduleType.AnyDate;

                        break;
                    }

                    case BusinessLayer.Documents.Orders.DeliveryScheduleType.BasedOnCustomersDeliveryDays:
                    {
                        deliveryScheduleType = DeliveryScheduleType.BasedOnCustomersDeliveryDays;

                        break;
                    }
                }
            });
            
            return deliveryScheduleType;
        }
        
        /// <summary>
        /// Builds a new CustomerActivity wrapper on every call and does not cache it, unlike the
        /// customer and codelist getters below. Returns null when the draft has no activity.
        /// </summary>
        public async Task<Activities.CustomerActivity> GetActivityAsync()
        {
            Activities.CustomerActivity result = null;
            
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._orderDraft.Activity != null)
                {
                    result = new Activities.CustomerActivity(this._orderDraft.Activity);
                }
            });
            
            return result;
        }

        /// <summary>
        /// Same pattern as GetActivityAsync: a new User wrapper on every call, or null when the
        /// draft has no user.
        /// </summary>
        public async Task<Users.User> GetUserAsync()
        {
            Users.User result = null;
            
            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._orderDraft.User != null)
                {
                    result = new Users.User(this._orderDraft.User);
                }
            });
            
            return result;
        }

        /// <summary>
        /// Validation is refreshed on the scheduler before the stored result is converted. A result
        /// that would be IsValid is lowered to FailedOnlyWarningValidations while the draft has no
        /// delivery date. Every other status is returned unchanged.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync(CultureInfo cultureInfo)
        {
            await CustomTaskScheduler.Schedule(this.RefreshValidationIfNeeded);
            
            var validationStatus = this.ValidationResultToValidationStatus(this._orderValidationResult);

            if (validationStatus == ValidationStatus.IsValid)
            {
                if (!this._orderDraft.DeliveryDate.HasValue)
                {
                    validationStatus = ValidationStatus.FailedOnlyWarningValidations;
                }
            }

            return validationStatus;
        }

        /// <summary>
        /// The order type codelist and the sales team each become null when the draft lacks them.
        /// The customer is always wrapped, so the draft's Customer must be set for this call to
        /// succeed.
        /// </summary>
        public override async Task<OrderTypeSTData> GetTypeAsync()
        {
            OrderTypeSTData result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (this._orderDraft != null)
                {
                    var blOrderType = this._orderDraft.Type == null ? null : new CodelistItem(this._orderDraft.Type);
                    var blSalesTeam = this._orderDraft.SalesTeam == null ? null : new Ixritec.ApplicationLayer.SalesTeams.SalesTeam(this._orderDraft.SalesTeam);

                    result = new OrderTypeSTData(blOrderType, blSalesTeam, new Customer(this._orderDraft.Customer));
                }
             });

            return result;
        }

        /// <summary>
        /// Returns the stored configuration field directly and does not go through
        /// GetEditableOrderDraftConfiguration. It can therefore differ from the Configuration
        /// property until that field is assigned.
        /// </summary>
        internal override OrderConfiguration GetConfiguration()
        {
            return this._editableOrderDraftConfiguration;
        }

        /// <summary>
        /// This is the lazy-load pattern that the later getters repeat. The first call resets the
        /// cached field, wraps the draft's value if there is one and sets the flag. Later calls
        /// skip the scheduler and return the cache, even if the draft's Wholesaler has changed
        /// since.
        /// </summary>
        public async Task<Customer> GetWholesalerAsync()
        {
            if (!this._wholesalerIsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._wholesaler = null;

                    if (this._orderDraft.Wholesaler != null)
                    {
                        this._wholesaler = new Customer(this._orderDraft.Wholesaler);
                    }

                    this._wholesalerIsLoaded = true;
                });
            }

            return this._wholesaler;
        }


        /// <summary>
        /// BillTo is converted by CustomerInfoType. Customer and OneTimeCustomer are cast to their
        /// business types and wrapped. Any other type throws ArgumentException inside the scheduled
        /// work. Because the flag is set only after the switch, a throw leaves _billToIsLoaded
        /// false and the next call tries again.
        /// </summary>
        public async Task<ICustomerInfo> GetBillToAsync()
        {
            if (!this._billToIsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._billTo = null;

                    if (this._orderDraft.BillTo != null)
                    {
                        switch (this._orderDraft.BillTo.Type)
                        {
                            case BusinessLayer.Customers.CustomerInfoType.Customer:
                            {
                                this._billTo = new Customer((BusinessLayer.Customers.Customer)this._orderDraft.BillTo);
                                break;
                            }

                            case BusinessLayer.Customers.CustomerInfoType.OneTimeCustomer:
                            {
                                this._billTo = new OneTimeCustomer((BusinessLayer.Customers.OneTimeCustomer)this._orderDraft.BillTo);
                                break;
                            }

                            default:
                            {
                                throw new ArgumentException("CustomerInfoType: " + this._orderDraft.BillTo.Type);
                            }
                        }
                    }

                    this._billToIsLoaded = true;
                });
            }

            return this._billTo;
        }

        /// <summary>
        /// Unlike GetBillToAsync, a ShipTo whose type is neither Customer nor OneTimeCustomer does
        /// not throw. It leaves _shipTo null, and that null is cached once the flag is set.
        /// </summary>
        public async Task<ICustomerInfo> GetShipToAsync()
        {
            if (!this._shipToIsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._shipTo = null;

                    if (this._orderDraft.ShipTo != null && this._orderDraft.ShipTo != null)
                    {
                        if (this._orderDraft.ShipTo.Type == BusinessLayer.Customers.CustomerInfoType.Customer)
                        {
                            this._shipTo = new Customer((BusinessLayer.Customers.Customer)this._orderDraft.ShipTo);
                        }
                        else if (this._orderDraft.ShipTo.Type == BusinessLayer.Customers.CustomerInfoType.OneTimeCustomer)
                        {
                            this._shipTo = new OneTimeCustomer((BusinessLayer.Customers.OneTimeCustomer)this._orderDraft.ShipTo);
                        }
                    }

                    this._shipToIsLoaded = true;
                });
            }

            return this._shipTo;
        }


        /// <summary>
        /// Same handling as ShipTo. A payer of an unhandled type is cached as null and is not
        /// reported as an error.
        /// </summary>
        public async Task<ICustomerInfo> GetPayerAsync()
        {
            if (!this._payerIsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._payer = null;

                    if (this._orderDraft.Payer != null)
                    {
                        if (this._orderDraft.Payer.Type == BusinessLayer.Customers.CustomerInfoType.Customer)
                        {
                            this._payer = new Customer((BusinessLayer.Customers.Customer)this._orderDraft.Payer);
                        }
                        else if (this._orderDraft.Payer.Type == BusinessLayer.Customers.CustomerInfoType.OneTimeCustomer)
                        {
                            this._payer = new OneTimeCustomer((BusinessLayer.Customers.OneTimeCustomer)this._orderDraft.Payer);
                        }
                    }

                    this._payerIsLoaded = true;
                });
            }

            return this._payer;
        }


        /// <summary>
        /// Wraps the draft's dedicated OneTimeCustomer property, which is separate from the BillTo,
        /// ShipTo and Payer values that may also hold a one-time customer.
        /// </summary>
        public async Task<OneTimeCustomer> GetOneTimeCustomerAsync()
        {
            if (!this._oneTimeCustomerIsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._oneTimeCustomer = null;

                    if (this._orderDraft.OneTimeCustomer != null)
                    {
                        this._oneTimeCustomer = new OneTimeCustomer(this._orderDraft.OneTimeCustomer);
                    }

                    this._oneTimeCustomerIsLoaded = true;
                });
            }

            return this._oneTimeCustomer;
        }

        /// <summary>
        /// Codelist value 1 follows the same load-once pattern. A missing value is cached as null,
        /// and the draft is not read again while _codelistItem1IsLoaded stays true.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            if (!this._codelistItem1IsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._codelistItem1 = null;

                    if (this._orderDraft.Codelist1Value != null)
                    {
                        this._codelistItem1 = new CodelistItem(this._orderDraft.Codelist1Value);
                    }

                    this._codelistItem1IsLoaded = true;
                });
            }

            return this._codelistItem1;
        }

        /// <summary>
        /// Same load-once pattern for codelist value 2, with its own flag, so loading one codelist
        /// never marks another as loaded.
        /// </summary>
        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            if (!this._codelistItem2IsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._codelistItem2 = null;

                    if (this._orderDraft.Codelist2Value != null)
                    {
                        this._codelistItem2 = new CodelistItem(this._orderDraft.Codelist2Value);
                    }

                    this._codelistItem2IsLoaded = true;
                });
            }

            return this._codelistItem2;
        }


        /// <summary>
        /// Same load-once pattern for codelist value 3, which is cached independently of the other
        /// codelist slots.
        /// </summary>
        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            if (!this._codelistItem3IsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._codelistItem3 = null;

                    if (this._orderDraft.Codelist3Value != null)
                    {
                        this._codelistItem3 = new CodelistItem(this._orderDraft.Codelist3Value);
                    }

                    this._codelistItem3IsLoaded = true;
                });
            }

            return this._codelistItem3;
        }


        /// <summary>
        /// Same load-once pattern for codelist value 4. A null result is cached just like a real
        /// value.
        /// </summary>
        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            if (!this._codelistItem4IsLoaded)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    this._codelistItem4 = null;

                    if (this._orderDraft.Codelist4Value != null)
                    {
                        this._codelistItem4 = new CodelistItem(this._orderDraft.Codelist4Value);
                    }

                    this._codelistItem4IsLoaded = true;
                });
            }

            return this._codelistItem4;
        }
    }
}
