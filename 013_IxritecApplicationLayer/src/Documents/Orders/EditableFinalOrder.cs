/*
 * Wraps a business-layer final order so the application layer can read it, edit a few of its
 * fields, save it, print it and manage its mail notification recipients. Most reads and writes of
 * the wrapped order run inside delegates passed to CustomTaskScheduler.Schedule, and their results
 * are copied into application-layer wrapper objects once the await returns. Saving stores the
 * order under the current session user. While the save callback is still set, saving then awaits
 * it and has the gamification manager recalculate the order. A recipient change goes first to the
 * business-layer collection, then to the local Recipients list, then out through the added or
 * removed event. Configuration-dependent calls share one lazily created OrderConfiguration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Invoices;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations;
using Ixritec.ApplicationLayer.Gamification;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// An order view over a saved final order. It can only be built inside this assembly, because
    /// the constructor is internal.
    /// </summary>
    public class EditableFinalOrder : Order
    {
        #region private fields and constructor

        /// <summary>
        /// The business-layer order behind every property, getter and setter here. The same
        /// instance is also handed to the base constructor.
        /// </summary>
        private readonly BusinessLayer.Documents.Orders.FinalOrder _finalOrder;
        /// <summary>
        /// Held only so the ConfigurationAndCustomizationError property can return it.
        /// </summary>
        private readonly OrderConfigurationAndCustomizationError _configurationAndCustomizationError;
        /// <summary>
        /// Awaited after each SaveAsync as long as it is non-null. FreeUpOrderDraftCreatedAction
        /// clears it, and after that saving no longer runs the callback or the gamification
        /// recalculation.
        /// </summary>
        private Func<Task> _finalOrderSaved;
        /// <summary>
        /// Starts as null and is filled on the first GetConfiguration call. From then on the same
        /// instance is reused.
        /// </summary>
        private OrderConfiguration _orderConfiguration;

        /// <summary>
        /// No arguments are checked here. A null finalOrderSaved is allowed, and SaveAsync then
        /// skips the callback step.
        /// </summary>
        internal EditableFinalOrder(BusinessLayer.Documents.Orders.FinalOrder finalOrder, OrderConfigurationAndCustomizationError configurationAndCustomizationError, Func<Task> finalOrderSaved)
            : base(finalOrder)
        {
            _finalOrder = finalOrder;
            _configurationAndCustomizationError = configurationAndCustomizationError;
            _finalOrderSaved = finalOrderSaved;
        }

        /// <summary>
        /// Raised after a recipient has been added to the business-layer collection and inserted at
        /// position 0 of Recipients. The event arguments always carry index 0.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<OrderMailNotificationRecipient>> OrderMailNotificationRecipientAdded;
        /// <summary>
        /// Raised after a recipient has been taken out of Recipients. The event arguments carry the
        /// index the recipient had before it was removed.
        /// </summary>
        public event EventHandler<CollectionItemRemoveEventArgs<OrderMailNotificationRecipient>> OrderMailNotificationRecipientRemoved;

        #endregion

        #region public properties
        public OrderConfigurationAndCustomizationError ConfigurationAndCustomizationError
        {
            get { return _configurationAndCustomizationError; }
        }

        public string Identifier
        {
            get { return _finalOrder.Identifier; }
        }

        public string OrderPONumber
        {
            get { return _finalOrder.OrderPONumber; }
        }

        public string TextField
        {
            get { return _finalOrder.TextField; }
        }

        public int? IntegerField
        {
            get { return _finalOrder.IntegerField; }
        }

        public decimal? DecimalField
        {
            get { return _finalOrder.DecimalField; }
        }

        public string Note
        {
            get { return _finalOrder.Note; }
        }

        /// <summary>
        /// Translates the business-layer status into the application-layer enum. A Created order is
        /// resolved further through its approval status. Any other unmapped value throws an
        /// ArgumentException whose message holds that value.
        /// </summary>
        public OrderStatus Status
        {
            get
            {
                switch (_finalOrder.Status)
                {
                    case BusinessLayer.Documents.Orders.OrderStatus.Accepted:
                        return OrderStatus.Accepted;
                    case BusinessLayer.Documents.Orders.OrderStatus.Cancelled:
                        return OrderStatus.Cancelled;
                    case BusinessLayer.Documents.Orders.OrderStatus.Created:
                        // A business-layer Created status does not map straight across. For
                        // example, a Created order with ApprovalStatus Rejected is reported as
                        // OrderStatus.Rejected.
                        return MapOrderApprovalStatusToOrderStatus();
                    case BusinessLayer.Documents.Orders.OrderStatus.Delivered:
                        return OrderStatus.Delivered;
                    case BusinessLayer.Documents.Orders.OrderStatus.Shipped:
                        return OrderStatus.Shipped;
                    default:
                        throw new ArgumentException("Order status: " + _finalOrder.Status);
                }
            }
        }

        public DateTime LastChanged
        {
            get { return _finalOrder.LastChanged; }
        }

        public string DeliveryRemark
        {
            get { return _finalOrder.DeliveryRemark; }
        }

        public byte[] Signature
        {
            get { return _finalOrder.Signature; }
        }

        public DateTime CreatedDate
        {
            get { return _finalOrder.CreatedDate; }
        }

        public DateTime? AcceptedDate
        {
            get { return _finalOrder.AcceptedDate; }
        }

        public DateTime? DeliveredDate
        {
            get { return _finalOrder.DeliveredDate; }
        }

        public DateTime? CancelledDate
        {
            get { return _finalOrder.CancelledDate; }
        }

        public string CancelationNumber
        {
            get { return _finalOrder.CancelationNumber; }
        }

        public bool IsExternalyPriced
        {
            get { return _finalOrder.IsExternalyPriced; }
        }

        /// <summary>
        /// Gives other application-layer classes access to the wrapped business-layer order without
        /// another wrapper.
        /// </summary>
        internal BusinessLayer.Documents.Orders.FinalOrder BlFinalOrder
        {
            get { return _finalOrder; }
        }
        #endregion

        #region customer-related methods

        /// <summary>
        /// Reads the reference inside the scheduled delegate and wraps it only when it is set. With
        /// no one-time customer the result stays null. The codelist, user, payment term and
        /// rejection reason getters below follow the same pattern.
        /// </summary>
        public async Task<OneTimeCustomer> GetOneTimeCustomerAsync()
        {
            OneTimeCustomer result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.OneTimeCustomer != null)
                {
                    result = new OneTimeCustomer(_finalOrder.OneTimeCustomer);
                }
            });

            return result;
        }

        #endregion

        #region Codelist-related methods

        /// <summary>
        /// Each of the six codelist getters reads its own slot in the same way. Each returns null
        /// when that slot is empty.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.Codelist1Value != null)
                {
                    result = new CodelistItem(_finalOrder.Codelist1Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.Codelist2Value != null)
                {
                    result = new CodelistItem(_finalOrder.Codelist2Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.Codelist3Value != null)
                {
                    result = new CodelistItem(_finalOrder.Codelist3Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.Codelist4Value != null)
                {
                    result = new CodelistItem(_finalOrder.Codelist4Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.Codelist5Value != null)
                {
                    result = new CodelistItem(_finalOrder.Codelist5Value);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.Codelist6Value != null)
                {
                    result = new CodelistItem(_finalOrder.Codelist6Value);
                }
            });

            return result;
        }
        #endregion

        #region other methods

        public async Task<User> GetUserAsync()
        {
            User result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.User != null)
                {
                    result = new User(_finalOrder.User);
                }
            });

            return result;
        }

        public async Task<PaymentTerm> GetPaymentTermAsync()
        {
            PaymentTerm result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.PaymentTerm != null)
                {
                    result = new PaymentTerm(_finalOrder.PaymentTerm);
                }
            });

            return result;
        }

        public async Task<CodelistItem> GetRejectionReasonAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder.RejectionReason != null)
                {
                    result = new CodelistItem(_finalOrder.RejectionReason);
                }
            });

            return result;
        }

        /// <summary>
        /// Bundles the type, the sales team and the customer into one result. Type and sales team
        /// become null when absent. The customer is always wrapped, whatever value the business
        /// layer holds.
        /// </summary>
        public override async Task<OrderTypeSTData> GetTypeAsync()
        {
            OrderTypeSTData result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_finalOrder != null)
                {
                    CodelistItem type = _finalOrder.Type != null ? new CodelistItem(_finalOrder.Type) : null;
                    SalesTeam salesTeam = _finalOrder.SalesTeam != null ? new SalesTeam(_finalOrder.SalesTeam) : null;

                    result = new OrderTypeSTData(type, salesTeam, new Customers.Customer(_finalOrder.Customer));
                }
            });

            return result;
        }
        #endregion

        /// <summary>
        /// Delegates to the cached configuration and asks for editable fields, since readOnly is
        /// false.
        /// </summary>
        public async Task<FieldsPresenter> GetAvailableFieldsAsync()
        {
            return await GetConfiguration().GetAvailableOrderFieldsAsync(readOnly: false);
        }

        #region Save

        /// <summary>
        /// The current user is read before the save is scheduled, so the save runs with the user
        /// who was current when SaveAsync was called.
        /// </summary>
        public async Task SaveAsync()
        {
            var user = ApplicationSessionContext.Instance.CurrentUser;
            await CustomTaskScheduler.Schedule(delegate
            {
                _finalOrder.Save(user.BlUser);
            });

            // The callback is checked for null first. The gamification recalculation sits inside
            // the same block, so it only runs when the callback ran.
            if (_finalOrderSaved != null)
            {
                await _finalOrderSaved();

                // Recalculation is keyed by the order's internal id and only starts after the
                // callback has finished.
                await GamificationManager.Instance.RecalculateObjectAsync(GameObjectType.Orders, _finalOrder.OrderInternalId);
            }
        }
        #endregion

        /// <summary>
        /// The template is unwrapped to its business-layer form. The export type is cast across to
        /// the business-layer enum, which keeps its numeric value.
        /// </summary>
        public async Task<PrintFile> PrintAsync(OrderPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                // The exception is caught inside the delegate and kept in a local. This lets it be
                // thrown again from this method after the await.
                try
                {
                    printFile = _finalOrder.Print(printTemplate.BlOrderPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
            });

            if (exception != null)
            {
                throw exception;
            }

            PrintFile result = null;

            // When the business layer returns no file, the result is null rather than an empty
            // wrapper.
            if (printFile != null)
            {
                result = new PrintFile(printFile);
            }

            return result;
        }

        /// <summary>
        /// The filter is built on the caller's side before scheduling. It keeps only order print
        /// templates whose format appears in the session's SupportedPrintTemplateFormats.
        /// </summary>
        public async Task<CollectionPresenter<OrderPrintTemplate>> GetAvailablePrintTemplates()
        {
            var printtemplates = new List<OrderPrintTemplate>();

            var filter = new BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder();
            filter.FilterOrderPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(delegate
            {
                var collection = new BusinessLayer.PrintTemplates.PrintTemplateCollection();
                collection.LoadItems(filter);

                foreach (BusinessLayer.PrintTemplates.PrintTemplate item in collection)
                {
                    // Every loaded item is cast to the business-layer OrderPrintTemplate. Any item
                    // of another template type would throw an InvalidCastException here.
                    printtemplates.Add(new OrderPrintTemplate((BusinessLayer.PrintTemplates.OrderPrintTemplate)item));
                }
            });

            return new CollectionPresenter<OrderPrintTemplate>(printtemplates);
        }

        #region Invoice
        /// <summary>
        /// Copies each (text, invoice) pair from the business layer. A pair whose invoice is null
        /// is kept, with the text intact and a null Invoice.
        /// </summary>
        public async Task<CollectionPresenter<Tuple<string, Invoice>>> GetInvoiceCollectionAsync()
        {
            var invoices = new List<Tuple<string, Invoice>>();

            await CustomTaskScheduler.Schedule(delegate
            {
                foreach (var item in _finalOrder.Invoices)
                {
                    invoices.Add(new Tuple<string, Invoice>(item.Item1, item.Item2 != null ? new Invoice(item.Item2) : null));
                }
            });

            return new CollectionPresenter<Tuple<string, Invoice>>(invoices);
        }
        #endregion

        #region SETTERS (async problem)

        /// <summary>
        /// These internal setters write straight to the wrapped order on the scheduler. They do not
        /// save; the change is only stored by a later SaveAsync.
        /// </summary>
        internal async Task SetIdentifierAsync(string identifier)
        {
            await CustomTaskScheduler.Schedule(delegate
            {
                _finalOrder.Identifier = identifier;
            });
        }

        internal async Task SetOrderPONumberAsync(string orderPONumber)
        {
            await CustomTaskScheduler.Schedule(delegate
            {
                _finalOrder.OrderPONumber = orderPONumber;
            });
        }

        internal async Task SetTextFieldAsync(string textField)
        {
            await CustomTaskScheduler.Schedule(delegate
            {
                _finalOrder.TextField = textField;
            });
        }

        internal async Task SetIntegerFieldAsync(int? integerField)
        {
            await CustomTaskScheduler.Schedule(delegate
            {
            _finalOrder.IntegerField = integerField;
            });
        }

        internal async Task SetDecimalFieldAsync(decimal? decimalField)
        {
            await CustomTaskScheduler.Schedule(delegate
            {
                _finalOrder.DecimalField = decimalField;
            });
        }

        /// <summary>
        /// This overload takes a string and writes it to the order's Note.
        /// </summary>
        internal async Task SetDecimalFieldAsync(string note)
        {
            await CustomTaskScheduler.Schedule(delegate
            {
                _finalOrder.Note = note;
            });
        }
        #endregion

        #region statistics
        #region order statistics

        /// <summary>
        /// Statistics come from the shared configuration, using the culture that CurrentCulture
        /// reports right now.
        /// </summary>
        public async Task<CollectionPresenter<Configurations.OrderStatistics.OrderStatistic>> GetOrderStatisticsAsync()
        {
            return await GetConfiguration().GetOrderStatisticsAsync(CurrentCulture.Instance.Get());
        }
        #endregion

        #region order item statistics

        /// <summary>
        /// Without a search text, the collection is loaded with no full-text filter. A blank or
        /// whitespace-only search text counts as no search text.
        /// </summary>
        public async Task<CollectionPresenter<ReadOnlyOrderItem>> GetOrderItemsAsync(string searchText = null)
        {
            var orderItems = new List<ReadOnlyOrderItem>();

            var filter = new BusinessLayer.Documents.Orders.ReadOnlyOrderItemCollectionFilterBuilder();

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                filter.FilterOrderProductsUsingFulltext(searchText);
            }

            await CustomTaskScheduler.Schedule(delegate
            {
                // If the order has no item collection, the method returns an empty presenter
                // rather than null.
                var orderItemCollection = _finalOrder.OrderItems;

                if (orderItemCollection != null)
                {
                    orderItemCollection.LoadItems(filter);

                    foreach (BusinessLayer.Documents.Orders.ReadOnlyOrderItem orderItem in orderItemCollection)
                    {
                        // Only positive quantities get through. An item with quantity 0, or a
                        // negative one, is left out of the result.
                        if (orderItem.Quantity > 0)
                        {
                            // Each item receives this order and the same cached configuration
                            // instance.
                            orderItems.Add(ReadOnlyOrderItem.Create(orderItem, this, GetConfiguration()));
                        }
                    }
                }
            });

            return new CollectionPresenter<ReadOnlyOrderItem>(orderItems);
        }
        #endregion
        #endregion

        #region order mail notifications
        /// <summary>
        /// Runs the base GetAvailableContacts on the scheduler. A null searchString is passed
        /// through unchanged.
        /// </summary>
        public async Task<CollectionPresenter<Contact>> GetAvailableContactsAsync(string searchString = null)
        {
            CollectionPresenter<Contact> result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                result = GetAvailableContacts(searchString);
            });

            return result;
        }

        public async Task<OrderMailNotificationRecipient> AddOrderMailNotificationRecipientAsync(Contact contact)
        {
            // The local recipient list must be ready before the new recipient is inserted into it
            // below.
            await InitRecipientCollectionIfNeededAsync();

            OrderMailNotificationRecipient result = null;
            await CustomTaskScheduler.Schedule(delegate
            {
                // The business-layer recipient collection is loaded before adding to it, and never
                // loaded a second time.
                if (!BlOrder.OrderMailNotificationRecipients.IsLoaded)
                {
                    BlOrder.OrderMailNotificationRecipients.LoadItems();
                }

                result = new OrderMailNotificationRecipient(BlOrder.OrderMailNotificationRecipients.AddOrderMailNotificationRecipient(contact.BlContact));
            });

            // Inserting at position 0 keeps the list in step with the fixed index 0 that the added
            // event reports.
            Recipients.Insert(0, result);
            OnOrderMailNotificationRecipientAdded(result);

            return result;
        }

        public async Task<OrderMailNotificationRecipient> AddOrderMailNotificationRecipientAsync(string email)
        {
            OrderMailNotificationRecipient result = null;
            await InitRecipientCollectionIfNeededAsync();

            // Available contacts are fetched once and cached in AvailableContacts. Later calls
            // reuse that list and do not pick up contacts added afterwards.
            if (AvailableContacts == null)
            {
                var availableContacts = await GetAvailableContactsAsync();
                AvailableContacts = new List<Contact>(availableContacts);
            }

            // The match is exact and case-sensitive. A contact whose Email is null is skipped.
            var contact = AvailableContacts.FirstOrDefault(x => x.Email != null && x.Email.Equals(email));

            if (contact != null)
            {
                // A matching contact is added through the contact overload. That overload does its
                // own insert and raises the added event, so this branch does neither.
                result = await AddOrderMailNotificationRecipientAsync(contact);
            }
            else
            {
                // With no matching contact, the raw address is added as a recipient. It goes into
                // position 0 and raises the same event as a contact recipient.
                await CustomTaskScheduler.Schedule(delegate
                {
                    if (!BlOrder.OrderMailNotificationRecipients.IsLoaded)
                    {
                        BlOrder.OrderMailNotificationRecipients.LoadItems();
                    }

                    result = new OrderMailNotificationRecipient(BlOrder.OrderMailNotificationRecipients.AddOrderMailNotificationRecipient(email));
                });

                Recipients.Insert(0, result);
                OnOrderMailNotificationRecipientAdded(result);
            }

            return result;
        }

        /// <summary>
        /// The recipient is removed from the business-layer collection first, and only then from
        /// the local list.
        /// </summary>
        public async Task RemoveOrderMailNotificationRecipientAsync(OrderMailNotificationRecipient recipient)
        {
            await InitRecipientCollectionIfNeededAsync();

            await CustomTaskScheduler.Schedule(delegate
            {
                if (!BlOrder.OrderMailNotificationRecipients.IsLoaded)
                {
                    BlOrder.OrderMailNotificationRecipients.LoadItems();
                }

                BlOrder.OrderMailNotificationRecipients.RemoveOrderMailNotificationRecipient(recipient.BlOrderMailNotificationRecipient);
            });

            // The index is read before the removal so the removed event can report where the
            // recipient used to be.
            var oldIndex = Recipients.IndexOf(recipient);
            Recipients.Remove(recipient);
            OnOrderMailNotificationRecipientRemoved(recipient, oldIndex);
        }
        #endregion

        #region methods
        /// <summary>
        /// Clears the save callback. Later SaveAsync calls still save, but they skip the callback
        /// and the gamification recalculation.
        /// </summary>
        internal override void FreeUpOrderDraftCreatedAction()
        {
            this._finalOrderSaved = null;
        }

        /// <summary>
        /// Runs synchronously on the calling thread, not on the scheduler. The base configuration
        /// switch runs before the wholesaler is read. The result is null when the order has no
        /// wholesaler.
        /// </summary>
        internal Customer GetWholesaler()
        {
            Customer result = null;

            SwitchActualConfigurationToDefaultConfigurationIfNecessary();

            if (_finalOrder.Wholesaler != null)
            {
                result = new Customer(_finalOrder.Wholesaler);
            }

            return result;
        }
        #endregion

        #region protected methods

        /// <summary>
        /// Index 0 matches the Insert(0, ...) position used by both add paths.
        /// </summary>
        protected virtual void OnOrderMailNotificationRecipientAdded(OrderMailNotificationRecipient recipient)
        {
            OrderMailNotificationRecipientAdded?.Invoke(this, new CollectionItemAddEventArgs<OrderMailNotificationRecipient>(recipient, 0));
        }

        protected virtual void OnOrderMailNotificationRecipientRemoved(OrderMailNotificationRecipient recipient, int oldIndex)
        {
            OrderMailNotificationRecipientRemoved?.Invoke(this, new CollectionItemRemoveEventArgs<OrderMailNotificationRecipient>(recipient, oldIndex));
        }
        #endregion

        /// <summary>
        /// Lazy and not synchronized. The first call creates the configuration for this order, and
        /// every later call returns that same object.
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
        /// Maps the approval status of a Created order. NotDetermined and NotApplicable both stay
        /// Created. An unmapped value throws an ArgumentException whose message holds that value.
        /// </summary>
        private OrderStatus MapOrderApprovalStatusToOrderStatus()
        {
            switch (_finalOrder.ApprovalStatus)
            {
                case BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.WaitingForApproval:
                    return OrderStatus.WaitingForApproval;
                case BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.Approved:
                    return OrderStatus.Approved;
                case BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.Rejected:
                    return OrderStatus.Rejected;
                case BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.NotDetermined:
                case BusinessLayer.Documents.Orders.Repository.OrderApprovalStatus.NotApplicable:
                    return OrderStatus.Created;
                default:
                    throw new ArgumentException("OrderApprovalStatus: " + _finalOrder.ApprovalStatus);
            }
        }
    }
}
