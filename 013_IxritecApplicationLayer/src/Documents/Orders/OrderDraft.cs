/*
 * Wraps a business-layer order draft for the application layer. Read-only properties pass its
 * values straight through, and each async getter reads a related object through
 * CustomTaskScheduler.Schedule and wraps it in an application-layer type, or returns null when it
 * is absent. CopyAsync, PrepareForEditAsync and PrepareForSuspendedEditableOrder open the business
 * draft, or a new copy of it, for editing and return an EditableOrderDraft. That object receives
 * this class's save handlers, which fire the internal async callbacks and then reload the draft
 * from storage through RevertChanges. The _isOpenEdit flag links these calls: an edit sets it, and
 * a reload clears it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using CodelistItem = Ixritec.ApplicationLayer.Codelists.CodelistItem;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Application-layer view of a stored order draft; it also implements IOrderCommonData so
    /// drafts can be handled alongside other order kinds.
    /// </summary>
    public class OrderDraft : Order, IOrderCommonData
    {

        #region Fields

        /// <summary>
        /// The order this draft was opened from, if any. Only when it is itself a business-layer
        /// draft do editing sessions get a revert callback, and only then does saving a final order
        /// report this draft as deleted.
        /// </summary>
        private readonly Ixritec.BusinessLayer.Documents.Orders.Order _sourceOrder;
        /// <summary>
        /// Chooses how drafts are opened and copied: with the current trip and user (true) or with
        /// the current customer activity (false). When true, the product basket context is not set.
        /// </summary>
        private readonly bool _isOutsideActivity;
        /// <summary>
        /// Callback handed to every EditableOrderDraft built here; FreeUpOrderDraftCreatedAction
        /// clears it, so editors built after that receive null.
        /// </summary>
        private Action<OrderDraft> _orderDraftCreated;
        /// <summary>
        /// The wrapped business draft. It is not readonly because SetBlOrderDraft and RevertChanges
        /// replace it, and each time they also pass it to the base through SetBlOrder so both stay
        /// on the same instance.
        /// </summary>
        private Ixritec.BusinessLayer.Documents.Orders.OrderDraft _orderDraft;
        /// <summary>
        /// Created on first use by GetConfiguration and kept for the life of this object.
        /// </summary>
        private OrderConfiguration _orderConfiguration;
        /// <summary>
        /// True once the draft has been opened for editing and not yet reloaded. While it is set,
        /// PrepareForEditAsync keeps the current order type, and the prepare-for-edit type list
        /// offers only that type.
        /// </summary>
        private bool _isOpenEdit;
        /// <summary>
        /// Set only by PrepareFinalOrderForEditAsync and never cleared, so later edit sessions
        /// built by the prepare methods receive the same final order.
        /// </summary>
        private FinalOrder _finalOrderForEdit;
        #endregion

        #region Constructor

        internal OrderDraft(Ixritec.BusinessLayer.Documents.Orders.OrderDraft orderDraft, bool isOpenEdit, bool isOutsideActivity, Ixritec.BusinessLayer.Documents.Orders.Order sourceOrder = null, Action<OrderDraft> orderDraftCreated = null)
            : base(orderDraft)
        {
            _orderDraft = orderDraft;
            _isOpenEdit = isOpenEdit;
            _isOutsideActivity = isOutsideActivity;
            _orderDraftCreated = orderDraftCreated;
            _sourceOrder = sourceOrder;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised synchronously after an existing draft is saved again, following the async
        /// LastChangedChangedAsyncAction callback.
        /// </summary>
        public event EventHandler LastChangedChanged;

        #endregion

        #region Properties

        public DateTime? LastChangedDate
        {
            get { return _orderDraft.LastChangedDate; }
        }

        /// <summary>
        /// Taken from LastChangedDate, so it needs that date to have a value; on null,
        /// Nullable.Value throws InvalidOperationException.
        /// </summary>
        public DateTime CreatedDate
        {
            get { return LastChangedDate.Value; }
        }

        public int? TemplateInternalId
        {
            get { return _orderDraft.TemplateInternalId; }
        }

        public string DeliveryRemark
        {
            get { return _orderDraft.DeliveryRemark; }
        }

        public string Identifier
        {
            get { return _orderDraft.Identifier; }
        }

        /// <summary>
        /// Same value as Identifier; no separate external id is kept for a draft.
        /// </summary>
        public string ExternalId
        {
            get { return Identifier; }
        }

        public string OrderPONumber
        {
            get { return _orderDraft.OrderPONumber; }
        }

        public string TextField
        {
            get { return _orderDraft.TextField; }
        }
        
        public int? IntegerField
        {
            get { return _orderDraft.IntegerField; }
        }

        public decimal? DecimalField
        {
            get { return _orderDraft.DecimalField; }
        }

        public string Note
        {
            get { return _orderDraft.Note; }
        }

        public byte[] Signature
        {
            get { return _orderDraft.Signature; }
        }

        /// <summary>
        /// Fixed at Created for every draft; nothing in the wrapped draft is read.
        /// </summary>
        public OrderStatus Status
        {
            get { return OrderStatus.Created; }
        }

        internal Ixritec.BusinessLayer.Documents.Orders.OrderDraft BlOrderDraft
        {
            get { return _orderDraft; }
        }

        /// <summary>
        /// The internal callbacks below are awaited by the save and delete handlers in this class;
        /// each is copied to a local before the null check, so the check and the call use the same
        /// delegate.
        /// </summary>
        internal Func<OrderDraft, Task> LastChangedChangedAsyncAction { get; set; }

        internal Func<FinalOrder, Task> FinalOrderCreatedAsyncAction { get; set; }

        internal Func<OrderDraft, Task> OrderDraftDeletedAsyncAction { get; set; }

        internal Func<OrderDraft, Task> OrderDraftCreatedAsyncAction { get; set; }

        #endregion

        #region Public members

        #region Main Properties

        /// <summary>
        /// The related-object getters below share one pattern: the scheduled lambda fills a
        /// captured local, and the local keeps null when the business object is absent.
        /// </summary>
        public async Task<CustomerActivity> GetActivityAsync()
        {
            CustomerActivity result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft.Activity != null)
                {
                    result = new CustomerActivity(_orderDraft.Activity);
                }
            });

            return result;
        }

        public async Task<User> GetUserAsync()
        {
            User result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft.User != null)
                {
                    result = new User(_orderDraft.User);
                }
            });

            return result;
        }

        public async Task<Trip> GetTripAsync()
        {
            Trip result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft.Trip != null)
                {
                    result = new Trip(_orderDraft.Trip);
                }
            });

            return result;
        }

        /// <summary>
        /// Calls SwitchActualConfigurationToDefaultConfigurationIfNecessary before reading the
        /// date, so the read happens after any configuration switch that call makes.
        /// </summary>
        public async Task<DateTime?> GetDeliveryDateAsync()
        {
            var result = default(DateTime?);
            await CustomTaskScheduler.Schedule(() =>
            {
                SwitchActualConfigurationToDefaultConfigurationIfNecessary();
                result = _orderDraft.DeliveryDate;
            });
            return result;
        }

        /// <summary>
        /// The result stays null only when no business draft is wrapped. Type and sales team may be
        /// null inside the result, but the customer is always wrapped, even if the draft has none.
        /// </summary>
        public override async Task<OrderTypeSTData> GetTypeAsync()
        {
            OrderTypeSTData result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft != null)
                {
                    CodelistItem type = _orderDraft.Type != null ? new CodelistItem(_orderDraft.Type) : null;
                    SalesTeam salesTeam = _orderDraft.SalesTeam != null ? new SalesTeam(_orderDraft.SalesTeam) : null;
                    Customer customer = new Customer(_orderDraft.Customer);
                    result = new OrderTypeSTData(type, salesTeam, customer);
                }
            });

            return result;
        }

        /// <summary>
        /// Chooses the wrapper from the customer-info Type: a registered customer or a one-time
        /// customer. Any other type value also returns null, just as a missing bill-to does.
        /// </summary>
        public async Task<ICustomerInfo> GetBillToAsync()
        {
            ICustomerInfo result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft.BillTo != null)
                {
                    if (_orderDraft.BillTo.Type == Ixritec.BusinessLayer.Customers.CustomerInfoType.Customer)
                    {
                        result = new Ixritec.ApplicationLayer.Customers.Customer((BusinessLayer.Customers.Customer)_orderDraft.BillTo);
                    }
                    else if (_orderDraft.BillTo.Type == BusinessLayer.Customers.CustomerInfoType.OneTimeCustomer)
                    {
                        result = new OneTimeCustomer((BusinessLayer.Customers.OneTimeCustomer)_orderDraft.BillTo);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Same type dispatch as GetBillToAsync, applied to the ship-to party.
        /// </summary>
        public async Task<ICustomerInfo> GetShipToAsync()
        {
            ICustomerInfo result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft.ShipTo != null)
                {
                    if (_orderDraft.ShipTo.Type == BusinessLayer.Customers.CustomerInfoType.Customer)
                    {
                        result = new Ixritec.ApplicationLayer.Customers.Customer((BusinessLayer.Customers.Customer)_orderDraft.ShipTo);
                    }
                    else if (_orderDraft.ShipTo.Type == BusinessLayer.Customers.CustomerInfoType.OneTimeCustomer)
                    {
                        result = new OneTimeCustomer((BusinessLayer.Customers.OneTimeCustomer)_orderDraft.ShipTo);
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Same type dispatch as GetBillToAsync, applied to the payer.
        /// </summary>
        public async Task<ICustomerInfo> GetPayerAsync()
        {
            ICustomerInfo result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft.Payer != null)
                {
                    if (_orderDraft.Payer.Type == BusinessLayer.Customers.CustomerInfoType.Customer)
                    {
                        result = new Ixritec.ApplicationLayer.Customers.Customer((BusinessLayer.Customers.Customer)_orderDraft.Payer);
                    }
                    else if (_orderDraft.Payer.Type == BusinessLayer.Customers.CustomerInfoType.OneTimeCustomer)
                    {
                        result = new OneTimeCustomer((BusinessLayer.Customers.OneTimeCustomer)_orderDraft.Payer);
                    }
                }
            });

            return result;
        }

        public async Task<OneTimeCustomer> GetOneTimeCustomerAsync()
        {
            OneTimeCustomer result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft.OneTimeCustomer != null)
                {
                    result = new OneTimeCustomer(_orderDraft.OneTimeCustomer);
                }
            });

            return result;
        }

        /// <summary>
        /// Codelist getters 1 to 6 are identical except for the source field; each wraps the
        /// selected item, or returns null when none is set.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       if (_orderDraft.Codelist1Value != null)
                                                       {
                                                           result = new CodelistItem(_orderDraft.Codelist1Value);
                                                       }
                                                   });

            return result;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       if (_orderDraft.Codelist2Value != null)
                                                       {
                                                           result = new CodelistItem(_orderDraft.Codelist2Value);
                                                       }
                                                   });

            return result;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       if (_orderDraft.Codelist3Value != null)
                                                       {
                                                           result = new CodelistItem(_orderDraft.Codelist3Value);
                                                       }
                                                   });

            return result;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       if (_orderDraft.Codelist4Value != null)
                                                       {
                                                           result = new CodelistItem(_orderDraft.Codelist4Value);
                                                       }
                                                   });

            return result;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       if (_orderDraft.Codelist5Value != null)
                                                       {
                                                           result = new CodelistItem(_orderDraft.Codelist5Value);
                                                       }
                                                   });

            return result;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem result = null;
            await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       if (_orderDraft.Codelist6Value != null)
                                                       {
                                                           result = new CodelistItem(_orderDraft.Codelist6Value);
                                                       }
                                                   });

            return result;
        }

        /// <summary>
        /// Like GetDeliveryDateAsync, it may switch the configuration before it reads the
        /// wholesaler.
        /// </summary>
        public async Task<Customer> GetWholesalerAsync()
        {
            Customer result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                SwitchActualConfigurationToDefaultConfigurationIfNecessary();
                if (_orderDraft.Wholesaler != null)
                {
                    result = new Customer(_orderDraft.Wholesaler);
                }

            });

            return result;
        }

        public async Task<PaymentTerm> GetPaymentTermAsync()
        {
            PaymentTerm result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft.PaymentTerm != null)
                {
                    result = new PaymentTerm(_orderDraft.PaymentTerm);
                }
            });

            return result;
        }
        #endregion

        /// <summary>
        /// Asks the draft's customer for the order types available to the current session user,
        /// filters them to the draft's sales team, loads them, and pairs each with fresh sales team
        /// and customer wrappers. The result is the list a caller picks from before CopyAsync.
        /// </summary>
        public async Task<CollectionPresenter<OrderTypeSTData>> GetAvailableOrderTypesSTDataForCopyAsync()
        {
            var types = new System.Collections.Generic.List<OrderTypeSTData>();

            await CustomTaskScheduler.Schedule(() =>
                {
                    CodelistItemCollection codelistItemCollection;
                    Customer customer = new Customer(_orderDraft.Customer);
                    codelistItemCollection = customer.BlCustomer.GetAvailableOrderTypes(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    var codelistItemCollectionFilterBuilder = new CodelistItemCollectionFilterBuilder();
                    codelistItemCollectionFilterBuilder.FilterCodelistItemForSalesTeams(new[] { _orderDraft.SalesTeam });
                    codelistItemCollection.LoadItems(codelistItemCollectionFilterBuilder);
                    types.AddRange(codelistItemCollection.Select(codelistItem => new OrderTypeSTData(new CodelistItem(codelistItem), new SalesTeam(_orderDraft.SalesTeam), new Customer(_orderDraft.Customer))));
                });

            return new CollectionPresenter<OrderTypeSTData>(types);
        }

        /// <summary>
        /// While the draft is open for editing, the result holds only the draft's current type, so
        /// the type cannot change mid-edit. Otherwise it builds the same filtered list as the copy
        /// variant.
        /// </summary>
        public async Task<CollectionPresenter<OrderTypeSTData>> GetAvailableOrderTypesSTDataForPrepareForEditAsync()
        {
            var types = new System.Collections.Generic.List<OrderTypeSTData>();
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_isOpenEdit)
                    {
                        types.Add(new OrderTypeSTData(new CodelistItem(_orderDraft.Type), new SalesTeam(_orderDraft.SalesTeam), new Customer(_orderDraft.Customer)));
                        return;
                    }
                    CodelistItemCollection codelistItemCollection;
                    Customer customer = new Customer(_orderDraft.Customer);
                    codelistItemCollection = customer.BlCustomer.GetAvailableOrderTypes(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    var codelistItemCollectionFilterBuilder = new CodelistItemCollectionFilterBuilder();
                    codelistItemCollectionFilterBuilder.FilterCodelistItemForSalesTeams(new[] { _orderDraft.SalesTeam });
                    codelistItemCollection.LoadItems(codelistItemCollectionFilterBuilder);
                    types.AddRange(codelistItemCollection.Select(codelistItem => new OrderTypeSTData(new CodelistItem(codelistItem), new SalesTeam(_orderDraft.SalesTeam), new Customer(_orderDraft.Customer))));
                });

            return new CollectionPresenter<OrderTypeSTData>(types);
        }

        /// <summary>
        /// Delegates to the lazily created OrderConfiguration, passing false.
        /// </summary>
        public async Task<FieldsPresenter> GetAvailableFieldsAsync()
        {
            return await GetConfiguration().GetAvailableOrderFieldsAsync(false);
        }

        /// <summary>
        /// Creates a new business draft from this one using the chosen type and all initialization
        /// data, then opens it for editing and wraps it. The original draft is left unchanged. The
        /// copy gets its own save handlers, no revert callback, and the copy itself as source
        /// order.
        /// </summary>
        public async Task<EditableOrderDraft> CopyAsync(OrderTypeSTData orderTypeSTData)
        {
            // These locals are filled inside the scheduled lambda and read after it completes; the
            // starting values are only placeholders until then.
            var orderConfigurationAndCustomizationError = OrderConfigurationAndCustomizationError.EverythingOk;
            Ixritec.BusinessLayer.Documents.Orders.OrderDraft copyOfDraftBl = null;
            var someProductsRemovedBasedOnInitialSet = true;
            Ixritec.BusinessLayer.Customers.Customer customerBl = null;
            Ixritec.BusinessLayer.SalesTeams.SalesTeam salesTeamBl = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_isOutsideActivity)
                {
                    // Outside an activity the copy is tied to the draft's customer, the current
                    // trip and the current user; inside one, to the current customer activity.
                    copyOfDraftBl = _orderDraft.CreateNewDraft(_orderDraft.Customer, ApplicationSessionContext.Instance.CurrentTrip.BlTrip, ApplicationSessionContext.Instance.CurrentUser.BlUser, orderTypeSTData.Type.BlCodelistItem, OrderDraftInitializationDataType.All);
                }
                else
                {
                    copyOfDraftBl = _orderDraft.CreateNewDraft(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl, orderTypeSTData.Type.BlCodelistItem, OrderDraftInitializationDataType.All);
                }

                // The business validation result is cast to the application enum; the
                // EditableOrderDraft receives it, so the editor learns about configuration
                // problems found here.
                orderConfigurationAndCustomizationError = (OrderConfigurationAndCustomizationError)copyOfDraftBl.ValidateConfigurationAndCustomization();

                // When validation reports a corrupted or missing configuration, the copy falls
                // back to the default configuration before editing begins. Any other result keeps
                // the copy's actual configuration.
                if (orderConfigurationAndCustomizationError == OrderConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization || orderConfigurationAndCustomizationError == OrderConfigurationAndCustomizationError.MissingConfiguration)
                {
                    copyOfDraftBl.SwitchActualConfigurationToDefaultConfiguration();
                }

                // The copy is opened for editing with the same context choice used when it was
                // created.
                if (_isOutsideActivity)
                {
                    copyOfDraftBl.Edit(ApplicationSessionContext.Instance.CurrentTrip.BlTrip, ApplicationSessionContext.Instance.CurrentUser.BlUser);
                }
                else
                {
                    copyOfDraftBl.Edit(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl);
                }
                someProductsRemovedBasedOnInitialSet = copyOfDraftBl.OrderItems.SomeProductsRemovedBasedOnInitialSet;

                customerBl = copyOfDraftBl.Customer;
                salesTeamBl = copyOfDraftBl.SalesTeam;
            });

            // Screen mode and scan permission are read after the scheduled block, outside
            // CustomTaskScheduler, because both are awaited calls.
            var orderScreenMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetOrderScreenModeAsync();
            var orderMode = new OrderMode(orderScreenMode);

            var isScanCusProdCodesAllowed = await GetIsScanCusProdCodesAllowedAsync();

            // The null argument is the revert callback; a fresh copy has no stored state to
            // reload. finalOrderForEdit is also null, because a copy never edits an existing final
            // order.
            var editableOrderDraft = new EditableOrderDraft(copyOfDraftBl, customerBl, salesTeamBl, 
                                                            _orderDraftCreated, 
                                                            orderConfigurationAndCustomizationError, 
                                                            HandleSaveCopiedFinaOrderExecuted, 
                                                            HandleSaveCopiedOrderDraftExecuted, 
                                                            null, 
                                                            copyOfDraftBl, 
                                                            someProductsRemovedBasedOnInitialSet, 
                                                            isOutsideActivity: _isOutsideActivity,
                                                            orderMode: orderMode,
                                                            finalOrderForEdit: null,
                                                            isScanCusProdCodesAllowed: isScanCusProdCodesAllowed);

            // The product basket is bound to the new editor only within a customer activity.
            if (!_isOutsideActivity)
            {
                await ProductBasket.Instance.SetOrderContext(editableOrderDraft);
            }
            return editableOrderDraft;
        }

        /// <summary>
        /// Passes false to the shared error lookup, unlike PrepareForEditAsync, which passes true
        /// when the type has just been changed.
        /// </summary>
        public async Task<OrderConfigurationAndCustomizationError> GetConfigurationAndCustomizationErrorAsync()
        {
            var result = OrderConfigurationAndCustomizationError.EverythingOk;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = GetOrderConfigurationAndCustomizationError(false);
            });
            return result;
        }

        /// <summary>
        /// Opens this draft itself for editing. On the first call the chosen type replaces the
        /// draft's type; once _isOpenEdit is set, the argument's type is ignored. The configuration
        /// check runs after the type change so it sees the new type. Setting _isOpenEdit here makes
        /// later calls keep the type until RevertChanges clears the flag.
        /// </summary>
        public async Task<EditableOrderDraft> PrepareForEditAsync(OrderTypeSTData orderTypeSTData)
        {
            var orderConfigurationAndCustomizationError = OrderConfigurationAndCustomizationError.EverythingOk;
            var someProductsRemovedBasedOnInitialSet = true;
            Ixritec.BusinessLayer.Customers.Customer customerBl = null;
            Ixritec.BusinessLayer.SalesTeams.SalesTeam salesTeamBl = null;

            await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       if (!_isOpenEdit)
                                                       {
                                                           _orderDraft.Type = orderTypeSTData.Type.BlCodelistItem;
                                                       }
                                                       // Example: a draft not yet open takes the new type
                                                       // and is checked with true; a second call while it
                                                       // is still open keeps its type and is checked with
                                                       // false.
                                                       orderConfigurationAndCustomizationError = GetOrderConfigurationAndCustomizationError(!_isOpenEdit);

                                                       SwitchActualConfigurationToDefaultConfigurationIfNecessary();

                                                       if (_isOutsideActivity)
                                                       {
                                                           _orderDraft.Edit(ApplicationSessionContext.Instance.CurrentTrip.BlTrip, ApplicationSessionContext.Instance.CurrentUser.BlUser);
                                                       }
                                                       else
                                                       {
                                                           _orderDraft.Edit(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl);
                                                       }
                                                       _isOpenEdit = true;
                                                       someProductsRemovedBasedOnInitialSet = _orderDraft.OrderItems.SomeProductsRemovedBasedOnInitialSet;
                                                        customerBl = _orderDraft.Customer;
                                                       salesTeamBl = _orderDraft.SalesTeam;
                                                   });

            // A revert callback is supplied only when the source order is a business draft; the
            // editor can then reload this draft and throw away unsaved edits.
            Func<Task> revertChangesOrderDraft = null;
            if (_sourceOrder is Ixritec.BusinessLayer.Documents.Orders.OrderDraft)
            {
                revertChangesOrderDraft = RevertChanges;
            }

            // Without a separate source order, the draft being edited counts as its own source.
            Ixritec.BusinessLayer.Documents.Orders.Order sourceOrder = _sourceOrder ?? _orderDraft;

            var orderScreenMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetOrderScreenModeAsync();
            var orderMode = new OrderMode(orderScreenMode);

            var isScanCusProdCodesAllowed = await GetIsScanCusProdCodesAllowedAsync();

            var editableOrderDraft = new EditableOrderDraft(_orderDraft, customerBl, salesTeamBl, 
                                                            _orderDraftCreated, 
                                                            orderConfigurationAndCustomizationError, 
                                                            HandleSaveFinaOrderExecutedAsync, 
                                                            HandleSaveOrderDraftExecutedAsync, 
                                                            revertChangesOrderDraft, 
                                                            sourceOrder, 
                                                            someProductsRemovedBasedOnInitialSet, 
                                                            isOutsideActivity: _isOutsideActivity,
                                                            orderMode: orderMode,
                                                            finalOrderForEdit: _finalOrderForEdit,
                                                            isScanCusProdCodesAllowed: isScanCusProdCodesAllowed);

            if (!_isOutsideActivity)
            {
                await ProductBasket.Instance.SetOrderContext(editableOrderDraft);
            }
            return editableOrderDraft;
        }

        /// <summary>
        /// The delete runs first; listeners are notified only after it completes, and not at all if
        /// the scheduled delete throws.
        /// </summary>
        public async Task DeleteAsync()
        {
            await CustomTaskScheduler.Schedule(() => _orderDraft.Delete());
            await RaiseOrderDraftDeleteEventAsync();
        }

        /// <summary>
        /// Statistics come from the cached configuration, evaluated for the current culture.
        /// </summary>
        public async Task<CollectionPresenter<OrderStatistic>> GetOrderStatisticsAsync()
        {
            return await GetConfiguration().GetOrderStatisticsAsync(CurrentCulture.Instance.Get());
        }

        public async Task<Commitment> GetCommitmentAsync()
        {
            Commitment result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderDraft.Commitment != null)
                {
                    result = Commitment.Create(_orderDraft.Commitment, new Customer(_orderDraft.Customer), new SalesTeam(_orderDraft.SalesTeam));
                }
            });
            return result;
        }

        /// <summary>
        /// Loads the read-only item collection before counting, so the count reflects what
        /// LoadItems fetched rather than an unloaded collection.
        /// </summary>
        public async Task<int> GetOrderItemsCountAsync()
        {
            int result = 0;
            await CustomTaskScheduler.Schedule(() =>
            {
                var readOnlyOrderItemCollection = BlOrderDraft.ReadOnlyOrderItems;
                readOnlyOrderItemCollection.LoadItems();
                result = readOnlyOrderItemCollection.Count;
            });

            return result;
        }

        /// <summary>
        /// Returns this instance typed as its Order base.
        /// </summary>
        public Order GetOrder()
        {
            return this;
        }
        #endregion

        #region internal members

        /// <summary>
        /// Stores the final order first, so PrepareForEditAsync passes it into the editor it
        /// builds. The stored value also applies to later edit sessions.
        /// </summary>
        internal async Task<EditableOrderDraft> PrepareFinalOrderForEditAsync(OrderTypeSTData orderTypeSTData, FinalOrder finalOrder)
        {
            _finalOrderForEdit = finalOrder;
            return await PrepareForEditAsync(orderTypeSTData);
        }

        /// <summary>
        /// Both this class and the base must point at the same business draft; setting only the
        /// field would leave base members reading the old one.
        /// </summary>
        internal void SetBlOrderDraft(Ixritec.BusinessLayer.Documents.Orders.OrderDraft orderDraft)
        {
            _orderDraft = orderDraft;
            SetBlOrder(_orderDraft);
        }


        /// <summary>
        /// Reopens the draft for a suspended editing session. It neither changes the type nor
        /// validates the configuration, so the editor is told EverythingOk and false for removed
        /// products. The configuration may still be switched to the default before editing.
        /// </summary>
        internal async Task<EditableOrderDraft> PrepareForSuspendedEditableOrder()
        {
            Ixritec.BusinessLayer.Customers.Customer customerBl = null;
            Ixritec.BusinessLayer.SalesTeams.SalesTeam salesTeamBl = null;
            await CustomTaskScheduler.Schedule(() =>
                                                   {
                                                       SwitchActualConfigurationToDefaultConfigurationIfNecessary();
                                                       if (_isOutsideActivity)
                                                       {
                                                           _orderDraft.Edit(ApplicationSessionContext.Instance.CurrentTrip.BlTrip, ApplicationSessionContext.Instance.CurrentUser.BlUser);
                                                       }
                                                       else
                                                       {
                                                           _orderDraft.Edit(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl);
                                                       }

                                                       customerBl = _orderDraft.Customer;
                                                       salesTeamBl = _orderDraft.SalesTeam;

                                                       _isOpenEdit = true;
                                                   });

            // Revert wiring and source-order fallback match PrepareForEditAsync.
            Func<Task> revertChangesOrderDraft = null;
            if (_sourceOrder is Ixritec.BusinessLayer.Documents.Orders.OrderDraft)
            {
                revertChangesOrderDraft = RevertChanges;
            }

            Ixritec.BusinessLayer.Documents.Orders.Order sourceOrder = _sourceOrder ?? _orderDraft;

            var orderScreenMode = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetOrderScreenModeAsync();
            var orderMode = new OrderMode(orderScreenMode);

            var isScanCusProdCodesAllowed = await GetIsScanCusProdCodesAllowedAsync();

            var editableOrderDraft = new EditableOrderDraft(_orderDraft, customerBl, salesTeamBl,
                                                            _orderDraftCreated,
                                                            OrderConfigurationAndCustomizationError.EverythingOk,
                                                            HandleSaveFinaOrderExecutedAsync,
                                                            HandleSaveOrderDraftExecutedAsync,
                                                            revertChangesOrderDraft,
                                                            sourceOrder,
                                                            false,
                                                            isOutsideActivity: _isOutsideActivity,
                                                            orderMode: orderMode,
                                                            finalOrderForEdit: _finalOrderForEdit, 
                                                            isScanCusProdCodesAllowed: isScanCusProdCodesAllowed);
            
            if (!_isOutsideActivity)
            {
                await ProductBasket.Instance.SetOrderContext(editableOrderDraft);
            }
            return editableOrderDraft;
        }
        
        /// <summary>
        /// Drops the created callback so editors built afterwards no longer call it.
        /// </summary>
        internal override void FreeUpOrderDraftCreatedAction()
        {
            _orderDraftCreated = null;
        }
        #endregion

        #region Private members

        private async Task RaiseOrderDraftDeleteEventAsync()
        {
            var eventHandler = OrderDraftDeletedAsyncAction;
            if (eventHandler != null)
            {
                await eventHandler(this);
            }
        }
        /// <summary>
        /// Reports the new final order first. When this draft came from a stored draft, listeners
        /// are then told the draft is deleted, in that order.
        /// </summary>
        private async Task HandleSaveFinaOrderExecutedAsync(FinalOrder finalOrder)
        {
            var eventHandler = FinalOrderCreatedAsyncAction;
            if (eventHandler != null)
            {
                await eventHandler(finalOrder);
            }

            if (_sourceOrder is Ixritec.BusinessLayer.Documents.Orders.OrderDraft)
            {
                await RaiseOrderDraftDeleteEventAsync();
            }
        }

        /// <summary>
        /// For a new draft, listeners get the created callback, and then the new draft reloads
        /// itself from storage. For an existing draft, the async change callback and the
        /// LastChangedChanged event fire, and then this instance reloads, which ends its edit mode.
        /// </summary>
        private async Task HandleSaveOrderDraftExecutedAsync(OrderDraft orderDraft, bool isNewDraft)
        {
            if (isNewDraft)
            {
                var eventHandler = OrderDraftCreatedAsyncAction;
                if (eventHandler != null)
                {
                    await eventHandler(orderDraft);
                }
                await orderDraft.RevertChanges();
            }
            else
            {
                var eventHandler = LastChangedChangedAsyncAction;
                if (eventHandler != null)
                {
                    await eventHandler(orderDraft);
                }

                if (LastChangedChanged != null)
                {
                    LastChangedChanged(this, EventArgs.Empty);
                }

                await RevertChanges();
            }
        }

        /// <summary>
        /// Copies only report the new final order; no deletion is raised, because the original
        /// draft remains.
        /// </summary>
        private async Task HandleSaveCopiedFinaOrderExecuted(FinalOrder finalOrder)
        {
            var eventHandler = FinalOrderCreatedAsyncAction;
            if (eventHandler != null)
            {
                await eventHandler(finalOrder);
            }
        }

        /// <summary>
        /// Reports the copied draft as created whatever isNewDraft says, then reloads that copy
        /// from storage.
        /// </summary>
        private async Task HandleSaveCopiedOrderDraftExecuted(OrderDraft orderDraft, bool isNewDraft)
        {
            var eventHandler = OrderDraftCreatedAsyncAction;
            if (eventHandler != null)
            {
                await eventHandler(orderDraft);
            }

            await orderDraft.RevertChanges();
        }

        /// <summary>
        /// Builds the configuration on first request and returns the same instance afterwards;
        /// nothing here rebuilds it when the business draft is replaced.
        /// </summary>
        internal override OrderConfiguration GetConfiguration()
        {
            if (_orderConfiguration == null)
            {
                _orderConfiguration = new OrderConfiguration(this);
            }

            return _orderConfiguration;
        }

        /// <summary>
        /// Does nothing for a draft that has no internal id. Otherwise it loads the customer's
        /// drafts for the current user, picks the one with this id, and makes it the wrapped draft
        /// in both this class and the base. It then clears _isOpenEdit and resets the configuration
        /// to the default, which throws away the in-memory edits.
        /// </summary>
        private async Task RevertChanges()
        {
            if (_orderDraft.OrderInternalId != null)
            {
                await CustomTaskScheduler.Schedule(() =>
                    {
                        var blCustomer = new Customer(_orderDraft.Customer).BlCustomer;
                        var orderDrafts = blCustomer.GetOrderDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                        orderDrafts.LoadItems();
                        var orderDraft = orderDrafts.GetOrderDraft(_orderDraft.OrderInternalId.Value);
                        _orderDraft = orderDraft;
                        SetBlOrder(_orderDraft);
                        _isOpenEdit = false;
                        ResetConfigurationToDefaultConfiguration(_orderDraft);
                    });
            }
        }

        /// <summary>
        /// Both conditions must hold: the user configuration allows scanning customer product
        /// codes, and the draft reports at least one such code. The draft check runs only when the
        /// user setting is on; otherwise the result stays false.
        /// </summary>
        private async Task<bool> GetIsScanCusProdCodesAllowedAsync()
        {
            bool result = false;
            bool isOrderScanCusProdCodesAllowed = await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetIsOrderScanCusProdCodesAllowedAsync();
            if (isOrderScanCusProdCodesAllowed)
            {
                await CustomTaskScheduler.Schedule(() => result = _orderDraft.CheckIfExistAnyCustomerProductCodes());
            }

            return result;
        }
        #endregion
    }
}
