/*
 * Wraps a business-layer order template for one customer as a read-only order. Simple properties
 * read straight through to the wrapped template. The Get...Async methods run their business-layer
 * reads inside CustomTaskScheduler.Schedule and return fresh application-layer wrappers, or null
 * where the template has no value. CreateDraftAsync turns the template into a new order draft,
 * choosing between a trip-based path and the current customer activity by the outside-activity
 * flag, then raises the optional callback and prepares the draft for editing. Order items and
 * available fields share one lazily built OrderConfiguration, and FreeUpOrderDraftCreatedAction
 * can drop the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.ApplicationLayer.SalesTeams;
using Bl = Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents read only Order Template which should belong to client.
    /// </summary>
    public class OrderTemplate : Order
    {
        /// <summary>
        /// Business-layer template that every property and getter below reads from; the assembly
        /// can also reach it through BlOrderTemplate.
        /// </summary>
        private readonly Bl.Documents.Orders.OrderTemplate _orderTemplate;
        /// <summary>
        /// Customer the template was opened for. It supplies the available order types, goes into
        /// every OrderTypeSTData built here, and is the customer passed on the outside-activity
        /// draft path.
        /// </summary>
        private readonly Customer _customer;
        /// <summary>
        /// When true, CreateDraftAsync builds the draft from the customer, current trip and current
        /// user; when false, from the current customer activity.
        /// </summary>
        private readonly bool _isOutsideActivity;
        /// <summary>
        /// Optional callback raised with each draft CreateDraftAsync creates; it is not readonly so
        /// that FreeUpOrderDraftCreatedAction can clear it.
        /// </summary>
        private Action<OrderDraft> _orderDraftCreated;
        /// <summary>
        /// Cache for GetConfiguration; null until the first call.
        /// </summary>
        private OrderConfiguration _orderConfiguration;

        /// <summary>
        /// The callback defaults to null, and then draft creation raises nothing.
        /// </summary>
        internal OrderTemplate(Bl.Documents.Orders.OrderTemplate orderTemplate, Customer customer, bool isOutsideActivity, Action<OrderDraft> orderDraftCreated = null)
            : base(orderTemplate)
        {
            _orderTemplate = orderTemplate;
            _customer = customer;
            _isOutsideActivity = isOutsideActivity;
            _orderDraftCreated = orderDraftCreated;
        }

        /// <summary>
        /// These properties read the wrapped template on every access instead of caching, so they
        /// show its current values.
        /// </summary>
        public string DeliveryRemark => _orderTemplate.DeliveryRemark;
        public string Identifier => _orderTemplate.Identifier;
        public string OrderPONumber => _orderTemplate.OrderPONumber;
        public string TextField => _orderTemplate.TextField;
        public int? IntegerField => _orderTemplate.IntegerField;
        public string Note => _orderTemplate.Note;
        public string TemplateName => _orderTemplate.TemplateName;

        /// <summary>
        /// Limits of 14 digits and 4 decimal places are declared as attributes; the getter itself
        /// does no rounding.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => _orderTemplate.DecimalField;

        public DateTime? ValidFrom => _orderTemplate.ValidFrom;
        public DateTime? ValidTill => _orderTemplate.ValidTill;

        internal Bl.Documents.Orders.OrderTemplate BlOrderTemplate => _orderTemplate;

        /// <summary>
        /// Returns null when the template has no bill-to customer; otherwise a new Customer wrapper
        /// is made on every call, so two calls never return the same instance. The ship-to, payer,
        /// codelist and payment-term getters below follow the same pattern.
        /// </summary>
        public async Task<Customer> GetBillToAsync()
        {
            Customer result = null;

            // result is written inside the scheduled delegate and returned only after the await,
            // so the delegate has finished by then.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.BillTo != null)
                {
                    result = new Customer(_orderTemplate.BillTo);
                }
            });

            return result;
        }

        public async Task<Customer> GetShipToAsync()
        {
            Customer result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.ShipTo != null)
                {
                    result = new Customer(_orderTemplate.ShipTo);
                }
            });

            return result;
        }

        public async Task<Customer> GetPayerAsync()
        {
            Customer result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.Payer != null)
                {
                    result = new Customer(_orderTemplate.Payer);
                }
            });

            return result;
        }

        /// <summary>
        /// Each of the six codelist slots is read on its own; an empty slot yields null, not an
        /// empty item.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.Codelist1Value != null)
                {
                    result = new CodelistItem(_orderTemplate.Codelist1Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.Codelist2Value != null)
                {
                    result = new CodelistItem(_orderTemplate.Codelist2Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.Codelist3Value != null)
                {
                    result = new CodelistItem(_orderTemplate.Codelist3Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.Codelist4Value != null)
                {
                    result = new CodelistItem(_orderTemplate.Codelist4Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.Codelist5Value != null)
                {
                    result = new CodelistItem(_orderTemplate.Codelist5Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.Codelist6Value != null)
                {
                    result = new CodelistItem(_orderTemplate.Codelist6Value);
                }
            });

            return result;
        }

        public async Task<PaymentTerm> GetPaymentTermAsync()
        {
            PaymentTerm result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate.PaymentTerm != null)
                {
                    result = new PaymentTerm(_orderTemplate.PaymentTerm);
                }
            });

            return result;
        }

        /// <summary>
        /// Builds the type and sales-team pair for this template. A missing type or sales team
        /// becomes a null member, and the customer is always the one the template was opened with.
        /// </summary>
        public override async Task<OrderTypeSTData> GetTypeAsync()
        {
            OrderTypeSTData result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_orderTemplate != null)
                {
                    var type = _orderTemplate.Type != null ? new CodelistItem(_orderTemplate.Type) : null;
                    var salesTeam = _orderTemplate.SalesTeam != null ? new SalesTeam(_orderTemplate.SalesTeam) : null;

                    result = new OrderTypeSTData(type, salesTeam, _customer);
                }
            });

            return result;
        }

        /// <summary>
        /// Runs the inherited configuration switch before reading the delivery date, in the same
        /// scheduled step.
        /// </summary>
        public async Task<DateTime?> GetDeliveryDateAsync()
        {
            DateTime? result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                SwitchActualConfigurationToDefaultConfigurationIfNecessary();

                result = _orderTemplate.DeliveryDate;
            });

            return result;
        }

        /// <summary>
        /// Delegates to GetWholesaler inside the scheduler; that method does the same configuration
        /// switch before reading.
        /// </summary>
        public async Task<Customer> GetWholesalerAsync()
        {
            Customer result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = GetWholesaler();
            });

            return result;
        }

        /// <summary>
        /// Not wrapped in the scheduler: it awaits the cached configuration's own async field
        /// query, passing false.
        /// </summary>
        public async Task<FieldsPresenter> GetAvailableFieldsAsync()
        {
            return await GetConfiguration().GetAvailableOrderFieldsAsync(false);
        }

        /// <summary>
        /// Starts from EverythingOk, and the scheduled check's outcome replaces it.
        /// </summary>
        public async Task<OrderConfigurationAndCustomizationError> GetConfigurationAndCustomizationErrorAsync()
        {
            OrderConfigurationAndCustomizationError result = OrderConfigurationAndCustomizationError.EverythingOk;

            await CustomTaskScheduler.Schedule(() =>
            {
                result = GetOrderConfigurationAndCustomizationError(false);
            });

            return result;
        }

        /// <summary>
        /// Lists the order types a new draft may use. These are the customer's types available to
        /// the session's current user, narrowed to the template's sales team and loaded before
        /// enumeration.
        /// </summary>
        public async Task<CollectionPresenter<OrderTypeSTData>> GetAvailableOrderTypesSTDataForCreateDraftAsync()
        {
            var types = new List<OrderTypeSTData>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var blTypes = _customer.BlCustomer.GetAvailableOrderTypes(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                var filter = new Bl.Codelists.CodelistItemCollectionFilterBuilder();
                filter.FilterCodelistItemForSalesTeams(_orderTemplate.SalesTeam);
                blTypes.LoadItems(filter);

                // Each entry pairs a type with a new SalesTeam wrapper over the template's own
                // sales team and this customer.
                types.AddRange(blTypes.Select(codelistItem => new OrderTypeSTData(new CodelistItem(codelistItem), new SalesTeam(_orderTemplate.SalesTeam), _customer)));
            });

            return new CollectionPresenter<OrderTypeSTData>(types);
        }

        /// <summary>
        /// orderTypeSTData.Type must be non-null, because both paths read its business-layer item.
        /// The draft is built inside the scheduler; the callback then gets the new draft before it
        /// is prepared for editing.
        /// </summary>
        public async Task<EditableOrderDraft> CreateDraftAsync(OrderTypeSTData orderTypeSTData)
        {
            OrderDraft orderDraft = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                Bl.Documents.Orders.OrderDraft blSavedOrder;

                // The outside-activity path passes the customer, trip and user explicitly, while
                // the other path passes only the current customer activity; both request all
                // initialization data.
                if (_isOutsideActivity)
                {
                    blSavedOrder = _orderTemplate.CreateNewDraft(_customer.BlCustomer, ApplicationSessionContext.Instance.CurrentTrip.BlTrip, ApplicationSessionContext.Instance.CurrentUser.BlUser, orderTypeSTData.Type.BlCodelistItem, Bl.Documents.Orders.OrderDraftInitializationDataType.All);
                }
                else
                {
                    blSavedOrder = _orderTemplate.CreateNewDraft(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl, orderTypeSTData.Type.BlCodelistItem, Bl.Documents.Orders.OrderDraftInitializationDataType.All);
                }

                // The draft keeps this template and the same callback; false goes in as its second
                // argument.
                orderDraft = new OrderDraft(blSavedOrder, false, _isOutsideActivity, _orderTemplate, _orderDraftCreated);
            });

            // Raised after the scheduled work ends and before PrepareForEditAsync; a null callback
            // is skipped.
            _orderDraftCreated?.Invoke(orderDraft);
            return await orderDraft.PrepareForEditAsync(orderTypeSTData);
        }

        /// <summary>
        /// Keeps only items with a positive quantity: an item with 2.5 is returned, and one with 0
        /// or -1 is left out. A template with no item collection yields an empty presenter.
        /// </summary>
        public async Task<CollectionPresenter<ReadOnlyOrderItem>> GetOrderItemsAsync()
        {
            var orderItems = new List<ReadOnlyOrderItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var blOrderItems = _orderTemplate.OrderItems;
                if (blOrderItems != null)
                {
                    blOrderItems.LoadItems();
                    foreach (var blOrderItem in blOrderItems)
                    {
                        if (blOrderItem.Quantity > decimal.Zero)
                        {
                            // Every item receives the single configuration cached by
                            // GetConfiguration.
                            orderItems.Add(ReadOnlyOrderItem.Create(blOrderItem, this, GetConfiguration()));
                        }
                    }
                }
            });

            return new CollectionPresenter<ReadOnlyOrderItem>(orderItems);
        }

        /// <summary>
        /// Synchronous core of GetWholesalerAsync. It switches configuration first, then returns
        /// null or a new Customer wrapper.
        /// </summary>
        internal Customer GetWholesaler()
        {
            Customer result = null;

            SwitchActualConfigurationToDefaultConfigurationIfNecessary();

            if (_orderTemplate.Wholesaler != null)
            {
                result = new Customer(_orderTemplate.Wholesaler);
            }

            return result;
        }

        /// <summary>
        /// After this, drafts created here receive a null callback and CreateDraftAsync raises
        /// nothing.
        /// </summary>
        internal override void FreeUpOrderDraftCreatedAction()
        {
            _orderDraftCreated = null;
        }

        /// <summary>
        /// Created on the first call and reused afterwards, so all callers on this template share
        /// one configuration instance.
        /// </summary>
        internal override OrderConfiguration GetConfiguration()
        {
            if (_orderConfiguration == null)
            {
                _orderConfiguration = new OrderConfiguration(this);
            }

            return _orderConfiguration;
        }
    }
}
