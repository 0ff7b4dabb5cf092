/*
 * Presents a business-layer final order to the application layer. Read-only properties read
 * straight from the wrapped business object. The async methods run their work through
 * CustomTaskScheduler.Schedule and wrap business objects into application-layer types. A
 * configuration-and-customization error is computed lazily and cached, and the configuration
 * switch is called before configuration-dependent reads. Cancelling, editing as draft and copying
 * to a draft need the outside-activity flag from the constructor: it chooses between the current
 * user and the current customer activity. After a cancel or a save, LastChangedChangedAsyncAction
 * is awaited and LastChangedChanged is posted to the UI context.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;

using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Invoices;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderListItem;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics;
using Ixritec.ApplicationLayer.Documents.Orders.Data;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.WorkingDay;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using Ixritec.BusinessLayer.Infrastructure;

using FinalOrderBllObject = Ixritec.BusinessLayer.Documents.Orders.FinalOrder;
using CustomerActivityBllObject = Ixritec.BusinessLayer.Activities.CustomerActivity;
using OrderDraftBllObject = Ixritec.BusinessLayer.Documents.Orders.OrderDraft;
using ReadOnlyOrderItemBllObject = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Final order.
    /// </summary>
    public class FinalOrder : Order, IOrderCommonData
    {
        /// <summary>
        /// Null means the constructor got no flag, and then CancelAsync, PrepareForEditAsDraftAsync
        /// and CopyToDraftAsync throw InvalidOperationException. True makes those methods use the
        /// current user (and, when copying, the current trip). False makes them use the current
        /// customer activity.
        /// </summary>
        private readonly bool? _isOutsideActivity;
        /// <summary>
        /// Lazily cached result of GetOrderConfigurationAndCustomizationError(false).
        /// CanCancelAsync, PrepareForEditAsFinalAsync, GetFailedValidationBeforeEditAsDraftAsync
        /// and PrepareForEditAsDraftAsync fill it on first use, and the same step also calls the
        /// configuration switch. Until one of them runs, the ConfigurationAndCustomizationError
        /// property throws.
        /// </summary>
        private OrderConfigurationAndCustomizationError? _configurationAndCustomizationError;
        /// <summary>
        /// Callback handed to each OrderDraft this instance creates, and invoked directly by
        /// CopyToDraftAsync. FreeUpOrderDraftCreatedAction sets it to null.
        /// </summary>
        private Action<OrderDraft> _orderDraftCreated;

        /// <summary>
        /// Current business object that every property and method reads. SetFinalOrderAfterSave
        /// replaces it and also passes the new object to the base class.
        /// </summary>
        private FinalOrderBllObject _finalOrder;
        /// <summary>
        /// Created on the first GetConfiguration call and reused afterwards, also after
        /// SetFinalOrderAfterSave.
        /// </summary>
        private Configurations.OrderConfiguration _orderConfiguration;

        /// <summary>
        /// Occurs when final order is saved.
        /// </summary>
        public event EventHandler LastChangedChanged;

        /// <summary>
        /// Business logic object.
        /// </summary>
        public FinalOrderBllObject BlFinalOrder
        {
            // Returns whichever business object is current, so references taken before a save
            // point to the old object.
            get { return _finalOrder; }
        }

        /// <summary>
        /// Awaited by HandleFinalOrderSavedAsync before LastChangedChanged is posted.
        /// SetFinalOrderAfterSave raises the event without calling this action.
        /// </summary>
        internal Func<FinalOrder, Task> LastChangedChangedAsyncAction { get; set; }

        /// <summary>
        /// Gets last changed time.
        /// </summary>
        public DateTime LastChanged
        {
            // Like the other simple getters below, this reads the current business object on every
            // access and caches nothing.
            get { return _finalOrder.LastChanged; }
        }

        /// <summary>
        /// Gets delivery remark.
        /// </summary>
        public string DeliveryRemark
        {
            get { return _finalOrder.DeliveryRemark; }
        }

        /// <summary>
        /// Gets signature.
        /// </summary>
        public byte[] Signature
        {
            get { return _finalOrder.Signature; }
        }

        /// <summary>
        /// Gets created date.
        /// </summary>
        public DateTime CreatedDate
        {
            get { return _finalOrder.CreatedDate; }
        }

        /// <summary>
        /// Gets accepted date.
        /// </summary>
        public DateTime? AcceptedDate
        {
            get { return _finalOrder.AcceptedDate; }
        }

        /// <summary>
        /// Gets delivered date.
        /// </summary>
        public DateTime? DeliveredDate
        {
            get { return _finalOrder.DeliveredDate; }
        }

        /// <summary>
        /// Gets cancelled date.
        /// </summary>
        public DateTime? CancelledDate
        {
            get { return _finalOrder.CancelledDate; }
        }

        /// <summary>
        /// Gets cancelation number.
        /// </summary>
        public string CancelationNumber
        {
            get { return _finalOrder.CancelationNumber; }
        }

        /// <summary>
        /// Gets value that indicates if is external priced.
        /// </summary>
        public bool IsExternalyPriced
        {
            get { return _finalOrder.IsExternalyPriced; }
        }

        /// <summary>
        /// Gets value that indicates if is configuration and customization error.
        /// </summary>
        public OrderConfigurationAndCustomizationError ConfigurationAndCustomizationError
        {
            get
            {
                // GetConfigurationAndCustomizationErrorAsync does not fill this cache. Only the
                // methods that store into the field make this getter usable, and reading it
                // earlier throws NotSupportedException.
                if (!_configurationAndCustomizationError.HasValue)
                {
                    throw new NotSupportedException();
                }

                return _configurationAndCustomizationError.Value;
            }
        }

        /// <summary>
        /// Gets code.
        /// </summary>
        public string Identifier
        {
            get { return _finalOrder.Identifier; }
        }

        /// <summary>
        /// Gets PO number.
        /// </summary>
        public string OrderPONumber
        {
            get { return _finalOrder.OrderPONumber; }
        }

        /// <summary>
        /// Gets out text field.
        /// </summary>
        public string TextField
        {
            get { return _finalOrder.TextField; }
        }

        /// <summary>
        /// Gets out numeric field.
        /// </summary>
        public int? IntegerField
        {
            get { return _finalOrder.IntegerField; }
        }

        /// <summary>
        /// Gets out decimal field.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            // The attributes declare limits of 14 digits and 4 decimal places for consumers. The
            // getter returns the stored value without checking them.
            get { return _finalOrder.DecimalField; }
        }

        /// <summary>
        /// Gets shipping carrier.
        /// </summary>
        public string ShippingCarrier
        {
            get { return _finalOrder.ShippingCarrier; }
        }

        /// <summary>
        /// Gets tracking code.
        /// </summary>
        public string TrackingCode
        {
            get { return _finalOrder.TrackingCode; }
        }

        /// <summary>
        /// Gets link of shipping company to check progress of delivery.
        /// </summary>
        public string TrackingLink
        {
            get { return _finalOrder.TrackingLink; }
        }

        /// <summary>
        /// Gets note.
        /// </summary>
        public string Note
        {
            get { return _finalOrder.Note; }
        }

        /// <summary>
        /// Gets final order status.
        /// </summary>
        public OrderStatus Status
        {
            get
            {
                OrderStatus orderStatus;
                // Maps the business status to the application status one to one, except Created,
                // which is refined by approval status. Any business value not handled here throws
                // ArgumentException, and the message contains the status name.
                if (_finalOrder.Status == BusinessLayer.Documents.Orders.OrderStatus.Accepted)
                {
                    orderStatus = OrderStatus.Accepted;
                }
                else if (_finalOrder.Status == BusinessLayer.Documents.Orders.OrderStatus.Cancelled)
                {
                    orderStatus = OrderStatus.Cancelled;
                }
                else if (_finalOrder.Status == BusinessLayer.Documents.Orders.OrderStatus.Created)
                {
                    // A Created order is reported by its approval state. For example, Created with
                    // ApprovalStatus WaitingForApproval is reported as WaitingForApproval, and
                    // Created with no matching approval state stays Created.
                    orderStatus = ConvertCreatedFinalOrderToOrderStatus();
                }
                else if (_finalOrder.Status == BusinessLayer.Documents.Orders.OrderStatus.Delivered)
                {
                    orderStatus = OrderStatus.Delivered;
                }
                else if (_finalOrder.Status == BusinessLayer.Documents.Orders.OrderStatus.Shipped)
                {
                    orderStatus = OrderStatus.Shipped;
                }
                else
                {
                    // Reached for business statuses without an application equivalent, so a new
                    // business status must be added here before this property can show it.
                    throw new ArgumentException("Order status: " + _finalOrder.Status.ToString());
                }

                return orderStatus;
            }
        }

        public string ExternalId
        {
            get { return _finalOrder.ExternalId; }
        }

        /// <summary>
        /// Exposed only inside the assembly. Reads the template id stored on the business object,
        /// which may be null.
        /// </summary>
        internal int? TemplateInternalId
        {
            get { return _finalOrder.TemplateInternalId; }
        }

        internal int? FinalOrderInternalId
        {
            // Reads the business object's OrderInternalId, which may be null.
            get { return _finalOrder.OrderInternalId; }
        }

        /// <summary>
        /// The same business object goes to the base class and to _finalOrder, so both begin in
        /// sync. Leaving isOutsideActivity null keeps the instance read-only as far as cancel, edit
        /// as draft and copy are concerned.
        /// </summary>
        internal FinalOrder(FinalOrderBllObject finalOrder, bool? isOutsideActivity = null, Action<OrderDraft> orderDraftCreated = null)
            : base(finalOrder)
        {
            _finalOrder = finalOrder;
            _isOutsideActivity = isOutsideActivity;
            _orderDraftCreated = orderDraftCreated;
        }

        /// <summary>
        /// Gets one-time customer.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>One-time customer.</returns>
        public async Task<OneTimeCustomer> GetOneTimeCustomerAsync()
        {
            // The result variable is captured by the scheduled lambda, assigned there, and
            // returned after the await. When the business reference is null, null is returned.
            OneTimeCustomer oneTimeCustomer = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.OneTimeCustomer != null)
                    {
                        oneTimeCustomer = new OneTimeCustomer(_finalOrder.OneTimeCustomer);
                    }
                });
            return oneTimeCustomer;
        }

        /// <summary>
        /// Gets codelist value 1.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Codelist value.</returns>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            // Each of the six codelist getters reads its own slot on the business object, and each
            // returns null when its slot is empty.
            CodelistItem codelist1Value = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.Codelist1Value != null)
                    {
                        codelist1Value = new CodelistItem(_finalOrder.Codelist1Value);
                    }
                });
            return codelist1Value;
        }

        /// <summary>
        /// Gets codelist value 2.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Codelist value.</returns>
        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem codelist2Value = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.Codelist2Value != null)
                    {
                        codelist2Value = new CodelistItem(_finalOrder.Codelist2Value);
                    }
                });
            return codelist2Value;
        }

        /// <summary>
        /// Gets codelist value 3.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Codelist value.</returns>
        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem codelist3Value = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.Codelist3Value != null)
                    {
                        codelist3Value = new CodelistItem(_finalOrder.Codelist3Value);
                    }
                });
            return codelist3Value;
        }

        /// <summary>
        /// Gets codelist value 4.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Codelist value.</returns>
        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem codelist4Value = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.Codelist4Value != null)
                    {
                        codelist4Value = new CodelistItem(_finalOrder.Codelist4Value);
                    }
                });
            return codelist4Value;
        }

        /// <summary>
        /// Gets codelist value 5.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Codelist value.</returns>
        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem codelist5Value = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.Codelist5Value != null)
                    {
                        codelist5Value = new CodelistItem(_finalOrder.Codelist5Value);
                    }
                });
            return codelist5Value;
        }

        /// <summary>
        /// Gets codelist value 6.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Codelist value.</returns>
        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem codelist6Value = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.Codelist6Value != null)
                    {
                        codelist6Value = new CodelistItem(_finalOrder.Codelist6Value);
                    }
                });
            return codelist6Value;
        }

        /// <summary>
        /// Gets user.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>User.</returns>
        public async Task<User> GetUserAsync()
        {
            // A new User wrapper is created on every call, so two calls return distinct objects
            // for the same business user.
            User user = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.User != null)
                    {
                        user = new User(_finalOrder.User);
                    }
                });
            return user;
        }

        /// <summary>
        /// Gets payment term.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Payment term.</returns>
        public async Task<PaymentTerm> GetPaymentTermAsync()
        {
            // Null when the business object has no payment term.
            PaymentTerm paymentTerm = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.PaymentTerm != null)
                    {
                        paymentTerm = new PaymentTerm(_finalOrder.PaymentTerm);
                    }
                });
            return paymentTerm;
        }

        /// <summary>
        /// Gets rejection reason.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Rejection reason.</returns>
        public async Task<CodelistItem> GetRejectionReasonAsync()
        {
            // Null when the order has no rejection reason.
            CodelistItem rejectionReason = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.RejectionReason != null)
                    {
                        rejectionReason = new CodelistItem(_finalOrder.RejectionReason);
                    }
                });
            return rejectionReason;
        }

        /// <summary>
        /// Gets last trip on which order is created.
        /// </summary>
        /// <returns>Last trip on which order is created.</returns>
        public async Task<Trip> GetTripAsync()
        {
            // Wraps the trip recorded on the business object, or returns null when there is none.
            Trip trip = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.Trip != null)
                    {
                        trip = new Trip(_finalOrder.Trip);
                    }
                });
            return trip;
        }

        /// <summary>
        /// Gets last order type, sales team and customer on which order is created.
        /// </summary>
        /// <returns>Last order type, sales team and customer on which order is created.</returns>
        public override async Task<OrderTypeSTData> GetTypeAsync()
        {
            // Unlike the other getters, this one checks _finalOrder itself for null and then
            // returns null. Type and sales team may each be null inside the result, but the
            // customer is always wrapped.
            OrderTypeSTData orderTypeSTData = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder != null)
                    {
                        CodelistItem orderType = _finalOrder.Type != null ? new CodelistItem(_finalOrder.Type) : null;
                        SalesTeam orderSalesTeam = _finalOrder.SalesTeam != null ? new SalesTeam(_finalOrder.SalesTeam) : null;
                        orderTypeSTData = new OrderTypeSTData(orderType, orderSalesTeam, new Customer(_finalOrder.Customer));
                    }
                });
            return orderTypeSTData;
        }

        /// <summary>
        /// Gets available fields.
        /// </summary>
        /// <returns>Available fields.</returns>
        public async Task<FieldsPresenter> GetAvailableFieldsAsync()
        {
            // The switch runs on the scheduler first. The configuration call runs afterwards,
            // outside the scheduled lambda, because it is awaited by itself, and it is passed
            // false.
            await CustomTaskScheduler.Schedule(SwitchActualConfigurationToDefaultConfigurationIfNecessary);
            return await GetConfiguration().GetAvailableOrderFieldsAsync(false);
        }

        /// <summary>
        /// Gets delivery date.
        /// </summary>
        /// <returns>Delivery date.</returns>
        public async Task<DateTime?> GetDeliveryDateAsync()
        {
            // The switch and the read run in one scheduled block, so the delivery date is read
            // only after the switch has been called.
            DateTime? deliveryDate = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    SwitchActualConfigurationToDefaultConfigurationIfNecessary();
                    deliveryDate = _finalOrder.DeliveryDate;
                });
            return deliveryDate;
        }

        /// <summary>
        /// Gets wholesaler.
        /// </summary>
        /// <returns>Wholesaler.</returns>
        public async Task<Customer> GetWholesalerAsync()
        {
            Customer wholesaler = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    // Delegates to the synchronous GetWholesaler, so its switch call also runs
                    // inside the scheduled work.
                    wholesaler = GetWholesaler();
                });

            return wholesaler;
        }

        /// <summary>
        /// Gets activity.
        /// </summary>
        /// <returns>Activity.</returns>
        public async Task<CustomerActivity> GetActivityAsync()
        {
            CustomerActivity customerActivity = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.Activity != null)
                    {
                        customerActivity = new CustomerActivity(_finalOrder.Activity);
                    }
                });
            return customerActivity;
        }

        /// <summary>
        /// Gets BillTo. BillTo can be null only if this instance was created without order entry configuration selection.
        /// </summary>
        /// <returns>BillTo.</returns>
        public async Task<ICustomerInfo> GetBillToAsync()
        {
            // Chooses the wrapper by the business object's Type and casts BillTo to the matching
            // business class. A null BillTo or a Type outside the three cases returns null.
            ICustomerInfo customerInfo = default(ICustomerInfo);

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_finalOrder.BillTo != null)
                {
                    switch (_finalOrder.BillTo.Type)
                    {
                        case BusinessLayer.Customers.CustomerInfoType.Customer:
                            customerInfo = new Customer((BusinessLayer.Customers.Customer)_finalOrder.BillTo);
                            break;
                        case BusinessLayer.Customers.CustomerInfoType.OneTimeCustomer:
                            customerInfo = new OneTimeCustomer((BusinessLayer.Customers.OneTimeCustomer)_finalOrder.BillTo);
                            break;
                        case BusinessLayer.Customers.CustomerInfoType.HistorizedCustomerData:
                            customerInfo = new HistorizedCustomerData((BusinessLayer.Customers.HistorizedCustomerData)_finalOrder.BillTo);
                            break;
                    }
                }
            });

            return customerInfo;
        }

        /// <summary>
        /// Gets ShipTo.
        /// </summary>
        /// <returns>ShipTo.</returns>
        public async Task<ICustomerInfo> GetShipToAsync()
        {
            // Same dispatch as GetBillToAsync, applied to ShipTo. Null when ShipTo is null or its
            // Type is not one of the three handled kinds.
            ICustomerInfo customerInfo = default(ICustomerInfo);

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_finalOrder.ShipTo != null)
                {
                    switch (_finalOrder.ShipTo.Type)
                    {
                        case BusinessLayer.Customers.CustomerInfoType.Customer:
                            customerInfo = new Customer((BusinessLayer.Customers.Customer)_finalOrder.ShipTo);
                            break;
                        case BusinessLayer.Customers.CustomerInfoType.OneTimeCustomer:
                            customerInfo = new OneTimeCustomer((BusinessLayer.Customers.OneTimeCustomer)_finalOrder.ShipTo);
                            break;
                        case BusinessLayer.Customers.CustomerInfoType.HistorizedCustomerData:
                            customerInfo = new HistorizedCustomerData((BusinessLayer.Customers.HistorizedCustomerData)_finalOrder.ShipTo);
                            break;
                    }
                }
            });

            return customerInfo;
        }

        /// <summary>
        /// Gets Payer.
        /// </summary>
        /// <returns>Payer.</returns>
        public async Task<ICustomerInfo> GetPayerAsync()
        {
            // Same dispatch as GetBillToAsync, applied to Payer. Null when Payer is null or its
            // Type is not one of the three handled kinds.
            ICustomerInfo customerInfo = default(ICustomerInfo);

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_finalOrder.Payer != null)
                {
                    switch (_finalOrder.Payer.Type)
                    {
                        case BusinessLayer.Customers.CustomerInfoType.Customer:
                            customerInfo = new Customer((BusinessLayer.Customers.Customer)_finalOrder.Payer);
                            break;
                        case BusinessLayer.Customers.CustomerInfoType.OneTimeCustomer:
                            customerInfo = new OneTimeCustomer((BusinessLayer.Customers.OneTimeCustomer)_finalOrder.Payer);
                            break;
                        case BusinessLayer.Customers.CustomerInfoType.HistorizedCustomerData:
                            customerInfo = new HistorizedCustomerData((BusinessLayer.Customers.HistorizedCustomerData)_finalOrder.Payer);
                            break;
                    }
                }
            });

            return customerInfo;
        }

        /// <summary>
        /// Cancels final order.
        /// </summary>
        /// <param name="cancellationReason">Cancellation reason.</param>
        /// <exception cref="CoreException">InvalidOperation|DataDuplication|PriceListItemNotAssigned|FormatViolation</exception>
        /// <returns>Task.</returns>
        public async Task CancelAsync(CodelistItem cancellationReason = null)
        {
            // Fails before any work when the constructor got no outside-activity flag.
            if (!_isOutsideActivity.HasValue)
            {
                throw new InvalidOperationException();
            }

            if (_isOutsideActivity.Value)
            {
                // Outside an activity, the cancel is recorded against the current session user.
                // The reason is optional: a null reason passes a null business codelist item
                // through the ?. operator.
                await CustomTaskScheduler.Schedule(() =>
                    {
                        _finalOrder.Cancel(ApplicationSessionContext.Instance.CurrentUser.BlUser, cancellationReason?.BlCodelistItem);
                    });
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                    {
                        // Inside an activity, the cancel is recorded against the current customer
                        // activity.
                        _finalOrder.Cancel(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl, cancellationReason?.BlCodelistItem);
                    });
            }

            // Runs only after Cancel returns, so an exception from Cancel skips both the
            // gamification recalculation and the saved notifications. The recalculation is keyed
            // by the Orders game object type and OrderInternalId.
            await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Orders, OrderInternalId);
            await HandleFinalOrderSavedAsync();
        }

        /// <summary>
        /// Checks if final order can be canceled.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Value that indicates if final order can be canceled.</returns>
        public async Task<bool> CanCancelAsync()
        {
            // On the first call this also fills the configuration error cache and calls the
            // switch, so ConfigurationAndCustomizationError becomes readable afterwards. The
            // answer itself comes from the business object, checked against the current session
            // user.
            bool canBeCanceled = false;

            await CustomTaskScheduler.Schedule(() =>
                {
                    if (!_configurationAndCustomizationError.HasValue)
                    {
                        _configurationAndCustomizationError = GetOrderConfigurationAndCustomizationError(false);
                        SwitchActualConfigurationToDefaultConfigurationIfNecessary();
                    }

                    canBeCanceled = _finalOrder.CheckIfIsCancelable(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                });

            return canBeCanceled;
        }

        /// <summary>
        /// Gets order configuration and customization error.
        /// </summary>
        /// <returns>Order configuration and customization error.</returns>
        public async Task<OrderConfigurationAndCustomizationError> GetConfigurationAndCustomizationErrorAsync()
        {
            // Recomputed on every call and never stored in the cache. The EverythingOk initial
            // value is always overwritten by the scheduled work.
            var orderConfigurationAndCustomizationError = OrderConfigurationAndCustomizationError.EverythingOk;
            await CustomTaskScheduler.Schedule(() =>
                {
                    orderConfigurationAndCustomizationError = GetOrderConfigurationAndCustomizationError(false);
                });
            return orderConfigurationAndCustomizationError;
        }

        /// <summary>
        /// Prepare the final order for editing as final order.
        /// </summary>
        /// <exception cref="CoreException">InvalidOperation</exception>
        /// <returns>Editable final order.</returns>
        public async Task<EditableFinalOrder> PrepareForEditAsFinalAsync()
        {
            EditableFinalOrder finalOrder = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    // Fills the cache before it is read with .Value below, so that read cannot
                    // throw.
                    if (!_configurationAndCustomizationError.HasValue)
                    {
                        _configurationAndCustomizationError = GetOrderConfigurationAndCustomizationError(false);
                        SwitchActualConfigurationToDefaultConfigurationIfNecessary();
                    }

                    // Edit is called on the business object before wrapping it.
                    // HandleFinalOrderSavedAsync is passed to the wrapper, so a save through the
                    // editable order triggers the same notifications as a cancel.
                    _finalOrder.Edit();
                    finalOrder = new EditableFinalOrder(_finalOrder, _configurationAndCustomizationError.Value, HandleFinalOrderSavedAsync);
                });
            return finalOrder;
        }

        /// <summary>
        /// Checks if final order can be edited as draft.
        /// </summary>
        /// <exception cref="CoreException">InvalidOperation|DatabaseError</exception>
        /// <returns>Value that indicates if final order can be edited as draft.</returns>
        public async Task<bool> CanEditAsDraftAsync()
        {
            bool canBeEditedAsDraft = false;
            // When quick order mode is enabled, the answer is false without asking the business
            // object.
            if (!await OrdersPresenter.IsQuickOrderModeEnabledAsync())
            {
                await CustomTaskScheduler.Schedule(() =>
                    {
                        canBeEditedAsDraft = _finalOrder.CheckIfIsEditableAsDraft(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    });
            }

            return canBeEditedAsDraft;
        }

        /// <summary>
        /// Gets failed attempts before edit final order as draft.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Failed attempts.</returns>
        public async Task<CollectionPresenter<OrderValidationResult<OrderEntryValidationFailure>>> GetFailedValidationBeforeEditAsDraftAsync()
        {
            // Each failed validation's type, identification, custom text and custom id are copied
            // into an application-layer result. An empty collection means nothing failed.
            var failedValidations = new List<OrderValidationResult<OrderEntryValidationFailure>>();
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (!_configurationAndCustomizationError.HasValue)
                    {
                        _configurationAndCustomizationError = GetOrderConfigurationAndCustomizationError(false);
                        SwitchActualConfigurationToDefaultConfigurationIfNecessary();
                    }

                    foreach (var wrongResult in _finalOrder.ValidateBeforeEditAsDraft().FailedValidations)
                    {
                        failedValidations.Add(new OrderValidationResult<OrderEntryValidationFailure>(wrongResult.Type, wrongResult.Identification, wrongResult.CustomValidationText, wrongResult.CustomValidationId));
                    }
                });
            return new CollectionPresenter<OrderValidationResult<OrderEntryValidationFailure>>(failedValidations);
        }

        /// <summary>
        /// Prepare the final order for editing as draft.
        /// </summary>
        /// <exception cref="CoreException">InvalidOperation|CodelistExceededLimit|CodelistAndRelationNotMatch|ItemNotFound|ValueIsRequired|QuantityTypeNotFound|DeliveryDateMustBeLaterOrEqualCurrentDate|DeliveryDateCannotBeSetBecauseOrderPullsSampling|InvalidOperation</exception>
        /// <returns>Editable draft order.</returns>
        public async Task<EditableOrderDraft> PrepareForEditAsDraftAsync()
        {
            // Because of the ||, the validation runs only when CanEditAsDraftAsync returns true.
            // Both checks run before the outside-activity flag is checked, so a missing flag is
            // reported only after they pass.
            if (!await CanEditAsDraftAsync() || (await GetFailedValidationBeforeEditAsDraftAsync()).Any())
            {
                throw new InvalidOperationException();
            }

            if (!_isOutsideActivity.HasValue)
            {
                throw new InvalidOperationException();
            }

            OrderDraftBllObject orderDraftBl = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (!_configurationAndCustomizationError.HasValue)
                    {
                        _configurationAndCustomizationError = GetOrderConfigurationAndCustomizationError(false);
                        SwitchActualConfigurationToDefaultConfigurationIfNecessary(); 
                    }

                    // Outside an activity, the draft is made for the current user and the order's
                    // own customer. Otherwise it is made under the current customer activity,
                    // which supplies that context.
                    if (_isOutsideActivity.Value)
                    {
                        orderDraftBl = _finalOrder.EditAsDraft(ApplicationSessionContext.Instance.CurrentUser.BlUser, _finalOrder.Customer);
                    }
                    else
                    {
                        orderDraftBl = _finalOrder.EditAsDraft(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl);
                    }
                });

            // The final order is passed as the draft's source together with the outside flag and
            // the callback. Type data from GetTypeAsync and this instance are then used to prepare
            // the editable draft.
            var orderDraft = new OrderDraft(orderDraftBl, false, _isOutsideActivity.Value, _finalOrder, _orderDraftCreated);

            OrderTypeSTData orderTypeSTData = await GetTypeAsync();
            return await orderDraft.PrepareFinalOrderForEditAsync(orderTypeSTData, this);
        }

        /// <summary>
        /// Gets available order types for final order. Using for the copy to draft operation. 
        /// </summary>
        /// <returns>Available order types for copy to draft operation.</returns>
        public async Task<CollectionPresenter<OrderTypeSTData>> GetAvailableOrderTypesSTDataForCopyToDraftAsync()
        {
            // Lists the order types the customer offers to the current user, filtered to the
            // order's own sales team. Each type is paired with new wrappers of that sales team and
            // customer.
            var types = new List<OrderTypeSTData>();
            await CustomTaskScheduler.Schedule(() =>
                {
                    var customer = new Customer(_finalOrder.Customer);
                    var customerCodelistCollection = customer.BlCustomer.GetAvailableOrderTypes(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    var filter = new BusinessLayer.Codelists.CodelistItemCollectionFilterBuilder();
                    filter.FilterCodelistItemForSalesTeams(new[] { _finalOrder.SalesTeam });
                    customerCodelistCollection.LoadItems(filter);

                    foreach (var codelistItemBl in customerCodelistCollection)
                    {
                        types.Add(new OrderTypeSTData(new CodelistItem(codelistItemBl), new SalesTeam(_finalOrder.SalesTeam), new Customer(_finalOrder.Customer)));
                    }
                });
            return new CollectionPresenter<OrderTypeSTData>(types);
        }

        /// <summary>
        /// Creates copy to draft draft.
        /// </summary>
        /// <param name="orderTypeSTData">Order type data.</param>
        /// <param name="orderCopyOption">Order copy mode.</param>
        /// <exception cref="CoreException">InvalidOperation|CodelistExceededLimit|CodelistAndRelationNotMatch|ItemNotFound|ValueIsRequired|QuantityTypeNotFound|DeliveryDateMustBeLaterOrEqualCurrentDate|DeliveryDateCannotBeSetBecauseOrderPullsSampling|InvalidOperation</exception>
        /// <returns>Draft order.</returns>
        public async Task<EditableOrderDraft> CopyToDraftAsync(OrderTypeSTData orderTypeSTData, OrderCopyOption orderCopyOption)
        {
            // Null is returned when the business layer creates no draft. In that case the callback
            // is not invoked either.
            EditableOrderDraft editableOrderDraft = null;

            if (!_isOutsideActivity.HasValue)
            {
                throw new InvalidOperationException();
            }

            OrderDraft copyOfDraft = null;
            bool isCustomCopy = false;
            await CustomTaskScheduler.Schedule(() =>
                {
                    OrderDraftBllObject orderDraftBl;
                    if (_isOutsideActivity.Value)
                    {
                        // Outside an activity, the copy uses the order's customer, the current
                        // trip and the current user. All three must be set in the session.
                        orderDraftBl = _finalOrder.CreateNewDraft(_finalOrder.Customer, ApplicationSessionContext.Instance.CurrentTrip.BlTrip, ApplicationSessionContext.Instance.CurrentUser.BlUser, orderTypeSTData.Type.BlCodelistItem, orderCopyOption.BlOrderDraftInitializationOption);
                    }
                    else
                    {
                        orderDraftBl = _finalOrder.CreateNewDraft(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl, orderTypeSTData.Type.BlCodelistItem, orderCopyOption.BlOrderDraftInitializationOption);
                    }

                    if (orderDraftBl != null)
                    {
                        copyOfDraft = new OrderDraft(orderDraftBl, false, _isOutsideActivity.Value, orderDraftBl, _orderDraftCreated);
                        // A copy option that is not built in counts as a custom copy. In that case
                        // the draft's own type, when set, overwrites orderTypeSTData.Type, which
                        // changes the object the caller passed in.
                        isCustomCopy = !orderCopyOption.BlOrderDraftInitializationOption.IsBuiltIn;

                        if (isCustomCopy && copyOfDraft.BlOrderDraft.Type != null)
                        {
                            orderTypeSTData.Type = new CodelistItem(copyOfDraft.BlOrderDraft.Type);
                        }
                    }
                });

            // The callback runs after the scheduled block and before the draft is prepared for
            // editing, so listeners see the draft before it is editable.
            if (_orderDraftCreated != null && copyOfDraft != null)
            {
                _orderDraftCreated(copyOfDraft);
            }

            if (copyOfDraft != null)
            {
                editableOrderDraft = await copyOfDraft.PrepareForEditAsync(orderTypeSTData);
                // The custom-copy flag computed during creation is carried onto the editable
                // draft.
                editableOrderDraft.IsCustomCopy = isCustomCopy;
            }

            return editableOrderDraft;
        }

        /// <summary>
        /// Gets possible order copy options. Using for the copy to draft operation. 
        /// </summary>
        /// <param name="orderTypeSTData">Order type data.</param>
        /// <param name="orderCopyOptionFormatter">Order copy option formatter.</param>
        /// <returns>Possible order copy options.</returns>
        public async Task<CollectionPresenter<OrderCopyOption>> GetAvailableOrderCopyOptionsForCopyToDraftAsync(OrderTypeSTData orderTypeSTData, IOrderCopyOptionFormatter orderCopyOptionFormatter)
        {
            var orderCopyOptions = new List<OrderCopyOption>();
            await CustomTaskScheduler.Schedule(() =>
                {
                    // Options depend on the chosen order type, so orderTypeSTData.Type must be
                    // set. Each option is wrapped with the given formatter.
                    foreach (var builtInOrderCopyOption in _finalOrder.GetAvailableOrderDraftInitializationOptions(orderTypeSTData.Type.BlCodelistItem))
                    {
                        orderCopyOptions.Add(new OrderCopyOption(builtInOrderCopyOption, orderCopyOptionFormatter));
                    }
                });
            return new CollectionPresenter<OrderCopyOption>(orderCopyOptions);
        }

        /// <summary>
        /// Gets invoices collection.
        /// </summary>
        /// <returns>Invoices collection.</returns>
        public async Task<CollectionPresenter<Tuple<string, Invoice>>> GetInvoiceCollectionAsync()
        {
            // Each pair's string is kept even when its invoice is null, and a null invoice stays
            // null instead of being wrapped.
            var invoices = new List<Tuple<string, Invoice>>();
            await CustomTaskScheduler.Schedule(() =>
                {
                    foreach (Tuple<string, BusinessLayer.Documents.Invoices.Invoice> invoice in _finalOrder.Invoices)
                    {
                        invoices.Add(new Tuple<string, Invoice>(invoice.Item1, invoice.Item2 != null ? new Invoice(invoice.Item2) : null));
                    }
                });
            return new CollectionPresenter<Tuple<string, Invoice>>(invoices);
        }

        /// <summary>
        /// Gets approval users.
        /// </summary>
        /// <exception cref="CoreException">ValueMustBeInPlainFormat|InvalidExpressionFormat</exception>
        /// <returns>Approval users.</returns>
        public async Task<CollectionPresenter<ApprovalUser>> GetApprovalUsersAsync()
        {
            var approvalUsers = new List<ApprovalUser>();
            await CustomTaskScheduler.Schedule(() =>
                {
                    // A null approval user collection gives an empty result. Otherwise the items
                    // are loaded before they are enumerated.
                    ApprovalUserCollection approvalUsersCollection = _finalOrder.ApprovalUsers;
                    if (approvalUsersCollection != null)
                    {
                        approvalUsersCollection.LoadItems();

                        foreach (BusinessLayer.Documents.ApprovalUser approvalUser in approvalUsersCollection)
                        {
                            approvalUsers.Add(new ApprovalUser(approvalUser));
                        }
                    }
                });
            return new CollectionPresenter<ApprovalUser>(approvalUsers);
        }

        /// <summary>
        /// Gets order items.
        /// </summary>
        /// <param name="searchText">Text to locate order item.</param>
        /// <exception cref="CoreException">InvalidOperation|ValueMustBeInPlainFormat</exception>
        /// <returns>Order items.</returns>
        public async Task<CollectionPresenter<ReadOnlyOrderItem>> GetOrderItemsAsync(string searchText = null)
        {
            // The filter is built before scheduling. Full-text filtering is applied only for
            // non-blank text, so null, empty or whitespace-only text lists every item.
            var orderItems = new List<ReadOnlyOrderItem>();
            var filter = new ReadOnlyOrderItemCollectionFilterBuilder();

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                filter.FilterOrderProductsUsingFulltext(searchText);
            }

            // The switch is scheduled as its own step before items are loaded, so items are
            // wrapped with the configuration as it stands after the switch.
            await CustomTaskScheduler.Schedule(SwitchActualConfigurationToDefaultConfigurationIfNecessary);
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    ReadOnlyOrderItemCollection orderItemsCollection = _finalOrder.OrderItems;
                    if (orderItemsCollection != null)
                    {
                        // Loads with the filter into the business object's own OrderItems
                        // collection, then wraps each item together with this order and its
                        // configuration.
                        orderItemsCollection.LoadItems(filter);

                        foreach (ReadOnlyOrderItemBllObject orderItem in orderItemsCollection)
                        {
                            orderItems.Add(ReadOnlyOrderItem.Create(orderItem, this, GetConfiguration()));
                        }
                    }
                });
            return new CollectionPresenter<ReadOnlyOrderItem>(orderItems);
        }

        /// <summary>
        /// Gets order item.
        /// </summary>
        /// <returns>Order item.</returns>
        public async Task<ReadOnlyOrderItem> GetOrderItemAsync(int internalId)
        {
            ReadOnlyOrderItem orderItem = null;
            await CustomTaskScheduler.Schedule(SwitchActualConfigurationToDefaultConfigurationIfNecessary);
            await CustomTaskScheduler.Schedule(() =>
                {
                    // Loads a clone of the collection without a filter, instead of loading
                    // _finalOrder.OrderItems itself. Null is returned when no item has the given
                    // internal id.
                    var clonedOrderItems = _finalOrder.OrderItems.Clone();
                    clonedOrderItems.LoadItems();
                    var orderItemBll = clonedOrderItems.GetOrderItem(internalId);
                    if (orderItemBll != null)
                    {
                        orderItem = ReadOnlyOrderItem.Create(orderItemBll, this, GetConfiguration());
                    }
                });
            return orderItem;
        }

        /// <summary>
        /// Gets order statistics.
        /// </summary>
        /// <returns>Order statistics.</returns>
        public async Task<CollectionPresenter<OrderStatistic>> GetOrderStatisticsAsync()
        {
            await CustomTaskScheduler.Schedule(SwitchActualConfigurationToDefaultConfigurationIfNecessary);
            // Statistics are produced for the current culture, after the switch has run.
            return await GetConfiguration().GetOrderStatisticsAsync(CurrentCulture.Instance.Get());
        }

        /// <summary>
        /// Gets commitment.
        /// </summary>
        /// <returns>Commitment.</returns>
        public async Task<Commitment> GetCommitmentAsync()
        {
            Commitment commitment = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.Commitment != null)
                    {
                        // The commitment is created together with new wrappers of the order's
                        // customer and sales team.
                        commitment = Commitment.Create(_finalOrder.Commitment, new Customer(_finalOrder.Customer), new SalesTeam(_finalOrder.SalesTeam));
                    }
                });
            return commitment;
        }

        /// <summary>
        /// Gets cancellation reason.
        /// </summary>
        /// <exception cref="CoreException">InvalidState</exception>
        /// <returns>Cancellation reason.</returns>
        public async Task<CodelistItem> GetCancellationReasonAsync()
        {
            CodelistItem cancellationReason = null;
            await CustomTaskScheduler.Schedule(() =>
                {
                    if (_finalOrder.CancellationReason != null)
                    {
                        cancellationReason = new CodelistItem(_finalOrder.CancellationReason);
                    }
                });
            return cancellationReason;
        }

        /// <summary>
        /// Gets the number of items in order.
        /// </summary>
        /// <returns>Number of items in order.</returns>
        public async Task<int> GetOrderItemsCountAsync()
        {
            int result = default(int);

            await CustomTaskScheduler.Schedule(() =>
            {
                // Reads through BlFinalOrder, loads the collection without a filter, and returns
                // its Count.
                ReadOnlyOrderItemCollection collection = BlFinalOrder.OrderItems;
                collection.LoadItems();

                result = collection.Count;
            });

            return result;
        }

        /// <summary>
        /// Gets current instance.
        /// </summary>
        /// <returns>Instance.</returns>
        public Order GetOrder()
        {
            // Lets code that works with IOrderCommonData get the instance as an Order.
            return this;
        }

        /// <summary>
        /// Gets order product list item configuration.
        /// </summary>
        /// <returns>Order product list item configuration.</returns>
        public async Task<OrderProductListItemConfiguration> GetProductListItemConfigurationAsync()
        {
            await CustomTaskScheduler.Schedule(SwitchActualConfigurationToDefaultConfigurationIfNecessary);
            // Returns the product list item settings from this order's configuration, after the
            // switch has run.
            return await GetConfiguration().GetProductListItemConfigurationAsync();
        }

        /// <summary>
        /// Synchronous core of GetWholesalerAsync. It calls the switch before reading the
        /// wholesaler and returns null when the order has none.
        /// </summary>
        internal Customer GetWholesaler()
        {
            Customer wholesaler = null;

            SwitchActualConfigurationToDefaultConfigurationIfNecessary();
            if (_finalOrder.Wholesaler != null)
            {
                wholesaler = new Customer(_finalOrder.Wholesaler);
            }

            return wholesaler;
        }

        /// <summary>
        /// After this runs, drafts created later get a null callback, and CopyToDraftAsync skips
        /// invoking it.
        /// </summary>
        internal override void FreeUpOrderDraftCreatedAction()
        {
            _orderDraftCreated = null;
        }

        /// <summary>
        /// Created lazily for this instance, with no locking. Because it is bound to this object
        /// rather than to the business object, it survives SetFinalOrderAfterSave.
        /// </summary>
        internal override Configurations.OrderConfiguration GetConfiguration()
        {
            if (_orderConfiguration == null)
            {
                _orderConfiguration = new Configurations.OrderConfiguration(this);
            }

            return _orderConfiguration;
        }

        /// <summary>
        /// Swaps in the saved business object, and also sets it on the base class through
        /// SetBlOrder, so both read the same object. The handler is copied to a local before
        /// posting, so the posted call uses the subscribers present at this moment.
        /// </summary>
        internal void SetFinalOrderAfterSave(FinalOrderBllObject finalOrder)
        {
            _finalOrder = finalOrder;
            SetBlOrder(finalOrder);

            EventHandler lastChangedChangedHandler = LastChangedChanged;
            if (lastChangedChangedHandler != null)
            {
                // The event is posted to the UI context rather than raised directly, so handlers
                // run there. Unlike HandleFinalOrderSavedAsync, this does not await
                // LastChangedChangedAsyncAction.
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    lastChangedChangedHandler(this, EventArgs.Empty);
                });
            }
        }

        /// <summary>
        /// Used after a cancel and passed to EditableFinalOrder as its save callback. The async
        /// action is awaited to completion before the event is posted.
        /// </summary>
        private async Task HandleFinalOrderSavedAsync()
        {
            if (LastChangedChangedAsyncAction != null)
            {
                await LastChangedChangedAsyncAction(this);
            }

            EventHandler lastChangedChangedHandler = LastChangedChanged;
            if (lastChangedChangedHandler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    lastChangedChangedHandler(this, EventArgs.Empty);
                });
            }
        }

        private OrderStatus ConvertCreatedFinalOrderToOrderStatus()
        {
            // Created is the fallback when the approval status is none of the three handled
            // values.
            OrderStatus orderStatus = OrderStatus.Created;

            if (_finalOrder.ApprovalStatus == OrderApprovalStatus.WaitingForApproval)
            {
                orderStatus = OrderStatus.WaitingForApproval;
            }
            else if (_finalOrder.ApprovalStatus == OrderApprovalStatus.Approved)
            {
                orderStatus = OrderStatus.Approved;
            }
            else if (_finalOrder.ApprovalStatus == OrderApprovalStatus.Rejected)
            {
                orderStatus = OrderStatus.Rejected;
            }

            return orderStatus;
        }
    }
}
