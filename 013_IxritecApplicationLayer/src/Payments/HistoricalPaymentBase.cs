/*
 * Wraps one business-layer historical payment for a customer and exposes it to the application
 * layer through lazily cached wrappers and async methods. Most async methods run their
 * business-layer work inside CustomTaskScheduler.Schedule. They collect results in local variables
 * captured by the lambda and return them, often as CollectionPresenter objects, after the await.
 * Payment items can be read as one flat list or grouped three ways: booking sheets by definition,
 * and orders and compensations by codelist type. Each grouping loads the shared PaymentItems
 * collection with a one-type filter and builds a two-level dictionary before turning it into group
 * objects. E-mail recipients are cached in a list that is kept in step with the business
 * collection and announced through events, while cancel, print and save delegate to the business
 * object using the session's current user or customer activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Compensations;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using BlBookingSheetOrders = Ixritec.BusinessLayer.BookingSheets.Order;
using BlPayments = Ixritec.BusinessLayer.Payments;
using BlPrinting = Ixritec.BusinessLayer.Infrastructure.Printing;
using BlPrintTemplates = Ixritec.BusinessLayer.PrintTemplates;
using BlUsers = Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Payments
{
    /// <summary>
    /// Base for historical payment wrappers. Derived classes supply Status and must call
    /// InitBaseProperties after this constructor, because until then SalesTeam, Payer and Creator
    /// return null.
    /// </summary>
    public abstract class HistoricalPaymentBase
    {
        #region Fields

        /// <summary>
        /// The wrapped business-layer payment. Every pass-through property and every load, cancel,
        /// print and save call goes through this one instance.
        /// </summary>
        private readonly BlPayments.HistoricalPayment _historicalPayment;
        private readonly Customer _customer;
        /// <summary>
        /// Created once per instance in the constructor and used only by GetTaxSummaryAsync.
        /// </summary>
        private readonly TaxSummaryRepository _taxSummaryRepository;

        /// <summary>
        /// Set only by InitBaseProperties, together with _payer and _creator.
        /// </summary>
        private SalesTeam _salesTeam;
        private Customer _payer;
        private User _creator;
        /// <summary>
        /// Lazy cache for PaymentMethod, built on first read and returned unchanged afterwards.
        /// </summary>
        private HistoricalPaymentMethod _historicalPaymentMethod;
        /// <summary>
        /// Recipient cache, null until InitPaymentEmailRecipientCollectionIfNeededAsync first runs.
        /// CreateRecipientAsync and RemoveRecipientAsync keep it in step with the business
        /// recipient collection, and SortRecipients replaces it with a new list.
        /// </summary>
        private List<PaymentEmailRecipient> _recipients;
        /// <summary>
        /// Flat item cache for GetHistoricalPaymentItemsAsync. The three grouping methods set it
        /// back to null, so the next flat read reloads every item type.
        /// </summary>
        private List<HistoricalPaymentItem> _historicalPayments;
        /// <summary>
        /// Per-view caches for the grouped item lists. Each is built once and returned again on
        /// later calls, and nothing in this class sets them back to null.
        /// </summary>
        private List<HistoricalPaymentBookingSheetDefinitionGroup> _historicalPaymentBookingSheetDefinitionGroups;
        private List<HistoricalPaymentOrderTypeGroup> _historicalPaymentOrderTypeGroups;
        private List<HistoricalPaymentCompensationTypeGroup> _historicalPaymentCompensationTypeGroups;

        #endregion

        #region Public events

        /// <summary>
        /// Raised after a new recipient is inserted at the front of the cached list, with that
        /// recipient as the argument.
        /// </summary>
        public event EventHandler<PaymentEmailRecipient> PaymentEmailRecipientAdded;

        /// <summary>
        /// Raised after a removal, carrying the recipient and the index it held in the cached list
        /// before it was removed.
        /// </summary>
        public event EventHandler<CollectionItemRemoveEventArgs<PaymentEmailRecipient>> PaymentEmailRecipientRemoved;

        /// <summary>
        /// Raised by CancelAsync with the HistoricalPayment built after the cancel step. It is
        /// internal, so only this assembly can subscribe.
        /// </summary>
        internal event EventHandler<HistoricalPayment> PaymentCanceled;

        #endregion

        #region Properties

        /// <summary>
        /// Supplied by each derived class.
        /// </summary>
        public abstract HistoricalPaymentStatus Status { get; }

        /// <summary>
        /// Chooses the wrapper by the runtime type of the business payment method, testing the
        /// non-check class first and the check class second. Anything else, including a null
        /// method, makes both as-casts null and throws InvalidOperationException.
        /// </summary>
        public HistoricalPaymentMethod PaymentMethod
        {
            get
            {
                if (_historicalPaymentMethod == null)
                {
                    BlPayments.PaymentMethod paymentMethod = _historicalPayment.PaymentMethod;

                    BlPayments.HistoricalNonCheckPaymentMethod nonCheckPaymentMethod = paymentMethod as BlPayments.HistoricalNonCheckPaymentMethod;
                    BlPayments.HistoricalCheckPaymentMethod checkPaymentMethod = paymentMethod as BlPayments.HistoricalCheckPaymentMethod;

                    if (nonCheckPaymentMethod != null)
                    {
                        _historicalPaymentMethod = new HistoricalNonCheckPaymentMethod(nonCheckPaymentMethod);
                    }
                    else if (checkPaymentMethod != null)
                    {
                        _historicalPaymentMethod = new HistoricalCheckPaymentMethod(checkPaymentMethod);
                    }
                    else
                    {
                        throw new InvalidOperationException("Invalid historical payment method.");
                    }
                }

                return _historicalPaymentMethod;
            }
        }

        public SalesTeam SalesTeam
        {
            get { return _salesTeam; }
        }

        public Customer Payer
        {
            get { return _payer; }
        }

        public Customer Customer
        {
            get { return _customer; }
        }

        public User Creator
        {
            get { return _creator; }
        }

        /// <summary>
        /// These pass-through properties read the business object on every access and are not
        /// cached.
        /// </summary>
        public String Id
        {
            get { return _historicalPayment.Id; }
        }

        public string PaymentNumber
        {
            get { return _historicalPayment.PaymentNumber; }
        }

        public DateTime CreatedDate
        {
            get { return _historicalPayment.CreatedDate; }
        }

        public string ContactName
        {
            get { return _historicalPayment.ContactName; }
        }

        public byte[] ContactSignature
        {
            get { return _historicalPayment.ContactSignature; }
        }

        internal BlPayments.HistoricalPayment HistoricalPaymentBl
        {
            get { return _historicalPayment; }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads TotalValue inside the scheduler on every call. Nothing is cached, so each call
        /// returns the business object's value at that moment.
        /// </summary>
        public async Task<decimal> GetTotalValueAsync()
        {
            decimal value = default(decimal);

            await CustomTaskScheduler.Schedule(() => { value = _historicalPayment.TotalValue; });

            return value;
        }

        /// <summary>
        /// Loads all payment items without a type filter and wraps each one by its Type. The list
        /// is cached, so later calls return the same items until one of the grouping methods sets
        /// the cache back to null.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalPaymentItem>> GetHistoricalPaymentItemsAsync()
        {
            if (this._historicalPayments == null)
            {
                _historicalPayments = new List<HistoricalPaymentItem>();

                await CustomTaskScheduler.Schedule(() =>
                {
                    var historicalPaymentItems = this._historicalPayment.PaymentItems;

                    // Loaded without a filter, unlike the grouping methods, which load this same
                    // PaymentItems collection with a single item type.
                    historicalPaymentItems.LoadItems();

                    foreach (var historicalPaymentItem in historicalPaymentItems)
                    {
                        // Each case casts to the business item class that matches its Type value.
                        // Booking sheet items also receive the customer; order and compensation
                        // items do not.
                        switch (historicalPaymentItem.Type)
                        {
                            case BlPayments.PaymentItemType.BookingSheet:
                                _historicalPayments.Add(HistoricalPaymentBookingSheetItem.Create((BlPayments.HistoricalPaymentBookingSheetItem)(historicalPaymentItem), _customer));
                                break;
                            case BlPayments.PaymentItemType.Order:
                                _historicalPayments.Add(HistoricalPaymentOrderItem.Create((BlPayments.HistoricalPaymentOrderItem)(historicalPaymentItem)));
                                break;
                            case BlPayments.PaymentItemType.Compensation:
                                _historicalPayments.Add(HistoricalPaymentCompensationItem.Create((BlPayments.HistoricalPaymentCompensatedItem)historicalPaymentItem));
                                break;
                            default:
                                // Any item type other than the three handled ones stops the whole
                                // load with InvalidOperationException.
                                throw new InvalidOperationException("Invalid historical payment type!");
                        }
                    }
                });
            }

            return new CollectionPresenter<HistoricalPaymentItem>(this._historicalPayments);
        }

        /// <summary>
        /// Groups booking sheet items first by booking sheet definition and then by booking sheet
        /// order, and caches the result. Example: items on (definition 5, order 10), (5, 10) and
        /// (7, 11) give two definition groups. The first holds one order with two items, and the
        /// second holds one order with one item.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalPaymentBookingSheetDefinitionGroup>> GetHistoricalPaymentBookingSheetDefinitionGroupsAsync()
        {
            if (this._historicalPaymentBookingSheetDefinitionGroups == null)
            {
                this._historicalPaymentBookingSheetDefinitionGroups = new List<HistoricalPaymentBookingSheetDefinitionGroup>();

                // This initial dictionary is replaced by the one built inside the scheduled
                // lambda.
                Dictionary<int, Dictionary<int, HistoricalPaymentFinalBookingSheetOrder>> groups =
                    new Dictionary<int, Dictionary<int, HistoricalPaymentFinalBookingSheetOrder>>();

                // Resets the shared flat item cache that GetHistoricalPaymentItemsAsync fills
                // lazily; a later call to that method then reloads it, because the cache is null.
                this._historicalPayments = null;

                BlPayments.PaymentItemCollectionFilterBuilder filterBuilder =
                    new BlPayments.PaymentItemCollectionFilterBuilder();

                // Only booking sheet items are loaded.
                // FillDictionaryForBookingSheetDefinitionGroup relies on this when its foreach
                // casts every item to the booking sheet item class.
                filterBuilder.FilterPaymentItemsWithTypes(new BlPayments.PaymentItemType[]
                {
                    BlPayments.PaymentItemType.BookingSheet,
                });

                await CustomTaskScheduler.Schedule(() =>
                {
                    BlPayments.HistoricalPaymentItemCollection collection = this._historicalPayment.PaymentItems;

                    // The filtered load fills the shared PaymentItems collection, and the
                    // dictionary is built from it within the same scheduled work.
                    collection.LoadItems(filterBuilder);

                    groups = FillDictionaryForBookingSheetDefinitionGroup(collection);
                });

                // Runs after the await and turns each definition's inner dictionary into one group
                // appended to the cached list.
                GenerateHistoricalPaymentBookingSheetDefinitionGroupsFromDictionary(groups);
            }

            return new CollectionPresenter<HistoricalPaymentBookingSheetDefinitionGroup>(this._historicalPaymentBookingSheetDefinitionGroups);
        }

        /// <summary>
        /// Follows the same flow as the booking sheet grouping, but for order items. These are
        /// grouped by the order's codelist type id and then by order internal id.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalPaymentOrderTypeGroup>> GetHistoricalPaymentOrderTypeGroupsAsync()
        {
            if (this._historicalPaymentOrderTypeGroups == null)
            {
                this._historicalPaymentOrderTypeGroups = new List<HistoricalPaymentOrderTypeGroup>();

                Dictionary<int, Dictionary<int, HistoricalPaymentFinalOrder>> groups =
                    new Dictionary<int, Dictionary<int, HistoricalPaymentFinalOrder>>();

                // Resets the shared flat item cache that GetHistoricalPaymentItemsAsync fills
                // lazily; a later call to that method then sees a null cache and reloads the items.
                this._historicalPayments = null;

                BlPayments.PaymentItemCollectionFilterBuilder filterBuilder =
                    new BlPayments.PaymentItemCollectionFilterBuilder();

                // Only order items are loaded, which matches the cast in
                // FillDictionaryForOrderTypeGroup.
                filterBuilder.FilterPaymentItemsWithTypes(new BlPayments.PaymentItemType[]
                {
                    BlPayments.PaymentItemType.Order,
                });

                await CustomTaskScheduler.Schedule(() =>
                {
                    BlPayments.HistoricalPaymentItemCollection collection = this._historicalPayment.PaymentItems;

                    collection.LoadItems(filterBuilder);

                    groups = FillDictionaryForOrderTypeGroup(collection);
                });

                GenerateHistoricalPaymentOrderTypesGroupsFromDictionary(groups);
            }

            return new CollectionPresenter<HistoricalPaymentOrderTypeGroup>(this._historicalPaymentOrderTypeGroups);
        }

        /// <summary>
        /// Follows the same flow for compensation items, grouped by compensation codelist type id
        /// and then by compensation internal id. Although the name lacks the Async suffix, it is
        /// awaited like the other two.
        /// </summary>
        public async Task<CollectionPresenter<HistoricalPaymentCompensationTypeGroup>> GetHistoricalPaymentCompensationsTypeGroups()
        {
            if (this._historicalPaymentCompensationTypeGroups == null)
            {
                this._historicalPaymentCompensationTypeGroups = new List<HistoricalPaymentCompensationTypeGroup>();

                Dictionary<int, Dictionary<int, HistoricalPaymentFinalCompensation>> groups =
                    new Dictionary<int, Dictionary<int, HistoricalPaymentFinalCompensation>>();

                // Resets the shared flat item cache that GetHistoricalPaymentItemsAsync fills
                // lazily; a later call to that method then sees a null cache and reloads the items.
                this._historicalPayments = null;

                BlPayments.PaymentItemCollectionFilterBuilder filterBuilder =
                    new BlPayments.PaymentItemCollectionFilterBuilder();

                // Only compensation items are loaded, which matches the cast in
                // FillDictionaryForCompensationTypeGroup.
                filterBuilder.FilterPaymentItemsWithTypes(new BlPayments.PaymentItemType[]
                {
                    BlPayments.PaymentItemType.Compensation,
                });

                await CustomTaskScheduler.Schedule(() =>
                {
                    BlPayments.HistoricalPaymentItemCollection collection = this._historicalPayment.PaymentItems;

                    collection.LoadItems(filterBuilder);

                    groups = FillDictionaryForCompensationTypeGroup(collection);
                });

                GenerateHistoricalPaymentCompensationTypesGroupsFromDictionary(groups);
            }

            return new CollectionPresenter<HistoricalPaymentCompensationTypeGroup>(this._historicalPaymentCompensationTypeGroups);
        }

        /// <summary>
        /// Builds a fresh tax summary on every call from order and compensation items only. Booking
        /// sheet items are not passed to the calculation, and the result is not cached.
        /// </summary>
        public async Task<CollectionPresenter<TaxSummaryItem>> GetTaxSummaryAsync()
        {
            List<TaxSummaryItem> taxSummaryItems = null;

            BlPayments.PaymentItemCollectionFilterBuilder filter = new BlPayments.PaymentItemCollectionFilterBuilder();
            filter.FilterPaymentItemsWithTypes(new BlPayments.PaymentItemType[]
            {
                BlPayments.PaymentItemType.Order,
                BlPayments.PaymentItemType.Compensation
            });

            await CustomTaskScheduler.Schedule(() =>
            {
                BlPayments.HistoricalPaymentItemCollection historicalPaymentItemCollection = this._historicalPayment.PaymentItems;
                historicalPaymentItemCollection.LoadItems(filter);

                // The collection goes to the repository right after the filtered load, inside the
                // same scheduled work.
                taxSummaryItems = _taxSummaryRepository.Calculate(historicalPaymentItemCollection);
            });

            // The count is taken from the list that Calculate returned.
            return new CollectionPresenter<TaxSummaryItem>(taxSummaryItems, taxSummaryItems.Count);
        }

        /// <summary>
        /// Adds the address to the business recipient collection first and then puts its wrapper at
        /// index 0 of the cache. New recipients therefore appear at the top until
        /// GetRecipientsAsync sorts again.
        /// </summary>
        public async Task<PaymentEmailRecipient> CreateRecipientAsync(String email)
        {
            // Loads the cache first so that Insert has a list to work on.
            await InitPaymentEmailRecipientCollectionIfNeededAsync();

            PaymentEmailRecipient paymentEmailRecipient = new PaymentEmailRecipient(this._historicalPayment.PaymentEmailRecipients.AddItem(email));

            this._recipients.Insert(0, paymentEmailRecipient);
            RaisePaymentEmailRecipientAddedEvent(paymentEmailRecipient);

            return paymentEmailRecipient;
        }

        /// <summary>
        /// Works like the e-mail overload but adds the contact's business object; contact must not
        /// be null, because BlContact is read from it.
        /// </summary>
        public async Task<PaymentEmailRecipient> CreateRecipientAsync(Contact contact)
        {
            await InitPaymentEmailRecipientCollectionIfNeededAsync();

            PaymentEmailRecipient paymentEmailRecipient = new PaymentEmailRecipient(_historicalPayment.PaymentEmailRecipients.AddItem(contact.BlContact));

            this._recipients.Insert(0, paymentEmailRecipient);
            RaisePaymentEmailRecipientAddedEvent(paymentEmailRecipient);

            return paymentEmailRecipient;
        }

        /// <summary>
        /// Removes the recipient from the business collection and then from the cache. The index is
        /// read before the list removal so the event reports the old position. If the recipient is
        /// not in the cache, IndexOf returns -1, Remove changes nothing, and the event still fires
        /// with -1.
        /// </summary>
        public async Task RemoveRecipientAsync(PaymentEmailRecipient recipient)
        {
            await InitPaymentEmailRecipientCollectionIfNeededAsync();

            this._historicalPayment.PaymentEmailRecipients.RemoveItem(recipient.BlPaymentEmailRecipient);

            int index = this._recipients.IndexOf(recipient);
            this._recipients.Remove(recipient);

            RaisePaymentEmailRecipientRemovedEvent(recipient, index);
        }

        /// <summary>
        /// Loads the cache if needed and always sorts it, so each call returns recipients in
        /// SortRecipients order, including any added at the front since the last call.
        /// </summary>
        public async Task<CollectionPresenter<PaymentEmailRecipient>> GetRecipientsAsync()
        {
            await InitPaymentEmailRecipientCollectionIfNeededAsync(sorting: true);

            return new CollectionPresenter<PaymentEmailRecipient>(this._recipients);
        }

        /// <summary>
        /// The current customer activity is read before the scheduled work. With no activity the
        /// result is false, and the short-circuit &amp;&amp; keeps CheckIfIsCancelable from being
        /// called.
        /// </summary>
        public async Task<bool> CanCancelAsync()
        {
            bool value = false;
            Activities.CustomerActivity activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
            await CustomTaskScheduler.Schedule(() => { value = activity != null && this._historicalPayment.CheckIfIsCancelable(); });

            return value;
        }

        /// <summary>
        /// Cancels through the current customer activity, then wraps the same business object in a
        /// new HistoricalPayment and raises PaymentCanceled with it.
        /// </summary>
        public async Task<HistoricalPayment> CancelAsync()
        {
            HistoricalPayment historicalPayment = null;

            Activities.CustomerActivity activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;

            await CustomTaskScheduler.Schedule(() =>
                {
                    // Without a current activity, Cancel is skipped, but the new wrapper is still
                    // created and the event is still raised.
                    if (activity != null)
                    {
                        this._historicalPayment.Cancel(activity.CustomerActivityBl);
                    }

                    // The returned wrapper is built from the same business object and customer as
                    // this instance, after the cancel call.
                    historicalPayment = HistoricalPayment.Create(this._historicalPayment, this._customer);
                });

            RaisePaymentCanceledEvent(historicalPayment);

            return historicalPayment;

        }

        /// <summary>
        /// Persists the business object through Save inside the scheduler and leaves the cached
        /// wrapper lists as they are.
        /// </summary>
        public async Task SaveAsync()
        {
            await CustomTaskScheduler.Schedule(() => { this._historicalPayment.Save(); });
        }

        /// <summary>
        /// Prints through the current customer activity when there is one and otherwise through the
        /// current user. Returns null when the business layer produces no file.
        /// </summary>
        public async Task<PrintFile> PrintAsync(PaymentPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            BlPrinting.PrintFile printFile = null;

            Activities.CustomerActivity activity = ApplicationSessionContext.Instance.CurrentCustomerActivity;
            Exception exception = null;
            BlPayments.HistoricalPayment businessLayerEntity = _historicalPayment;

            // CurrentUser must be set even when an activity exists, because BlUser is read from it
            // here before the branch.
            BlUsers.User user = ApplicationSessionContext.Instance.CurrentUser.BlUser;

            await CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    if (activity == null)
                    {
                        // The export type is cast between the application and business enums by
                        // numeric value, so both enums must keep matching underlying values.
                        printFile = businessLayerEntity.Print(user,
                            printTemplate.BlPaymentPrintTemplate,
                            (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                    }
                    else
                    {
                        printFile = businessLayerEntity.Print(activity.CustomerActivityBl,
                        printTemplate.BlPaymentPrintTemplate,
                        (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is captured inside the scheduled work and rethrown after the
                    // await, so it reaches the caller of PrintAsync.
                    exception = ex;
                }
            });

            if (exception != null)
            {
                throw exception;
            }

            if (printFile != null)
            {
                return new PrintFile(printFile);
            }

            return null;
        }

        /// <summary>
        /// Loads the payment print templates limited to the formats the session supports.
        /// </summary>
        public async Task<CollectionPresenter<PaymentPrintTemplate>> GetAvailablePrintTemplates()
        {
            List<PaymentPrintTemplate> printtemplates = new List<PaymentPrintTemplate>();

            BlPrintTemplates.PrintTemplateCollectionFilterBuilder filter =
                new BlPrintTemplates.PrintTemplateCollectionFilterBuilder();

            filter.FilterPaymentPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(() =>
                {
                    BlPrintTemplates.PrintTemplateCollection paymentPrintTemplates = new BlPrintTemplates.PrintTemplateCollection();
                    paymentPrintTemplates.LoadItems(filter);

                    foreach (BlPrintTemplates.PrintTemplate printtemplate in paymentPrintTemplates)
                    {
                        // Each loaded template is cast to the business payment template class, so
                        // a template of any other class would throw InvalidCastException.
                        printtemplates.Add(new PaymentPrintTemplate((BlPrintTemplates.PaymentPrintTemplate)printtemplate));
                    }
                });

            return new CollectionPresenter<PaymentPrintTemplate>(printtemplates);
        }

        /// <summary>
        /// Collects the payment's current e-mail recipients as EmailRecipient wrappers and passes
        /// them, with the optional search string, to the customer's GetAvailableContacts. It reads
        /// the business recipient collection directly and leaves the recipient cache untouched.
        /// </summary>
        public async Task<CollectionPresenter<Contact>> GetAvailableContactsAsync(String searchString = null)
        {
            List<Contact> availableContacts = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                List<EmailRecipient> emailRecipients = new List<EmailRecipient>();

                BlPayments.PaymentEmailRecipientCollection paymentEmailRecipients = this._historicalPayment.PaymentEmailRecipients;

                // Loads only when the collection reports itself as not loaded, and otherwise
                // reuses the items already there.
                if (!paymentEmailRecipients.IsLoaded)
                {
                    paymentEmailRecipients.LoadItems();
                }

                foreach (BlPayments.PaymentEmailRecipient paymentEmailRecipient in paymentEmailRecipients)
                {
                    emailRecipients.Add(new EmailRecipient(paymentEmailRecipient));
                }

                availableContacts = this._customer.GetAvailableContacts(emailRecipients, searchString);
            });

            return new CollectionPresenter<Contact>(availableContacts);
        }

        #endregion

        /// <summary>
        /// Protected, so only derived classes construct it. The tax summary repository is created
        /// here, one per instance.
        /// </summary>
        protected HistoricalPaymentBase(BlPayments.HistoricalPayment historicalPayment, Customer customer)
        {
            this._historicalPayment = historicalPayment;
            this._customer = customer;
            this._taxSummaryRepository = new TaxSummaryRepository();
        }

        /// <summary>
        /// Wraps the business sales team, payer and creator. Sales team and payer become null when
        /// the business value is null, while the creator is always wrapped and so is expected to be
        /// set.
        /// </summary>
        protected void InitBaseProperties()
        {
            this._salesTeam = this._historicalPayment.SalesTeam == null ? null : new SalesTeam(this._historicalPayment.SalesTeam);
            this._payer = this._historicalPayment.Payer == null ? null : new Customer(this._historicalPayment.Payer);
            this._creator = new User(this._historicalPayment.Creator);
        }

        /// <summary>
        /// Fills the recipient cache from the business collection only when it is null. Later calls
        /// skip the load and, when sorting is true, only re-sort the existing list.
        /// </summary>
        private async Task InitPaymentEmailRecipientCollectionIfNeededAsync(bool sorting = false)
        {
            if (_recipients == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _recipients = new List<PaymentEmailRecipient>();

                    var paymentEmailRecipients = this._historicalPayment.PaymentEmailRecipients;
                    paymentEmailRecipients.LoadItems();

                    foreach (var paymentEmailRecipient in paymentEmailRecipients)
                    {
                        this._recipients.Add(new PaymentEmailRecipient(paymentEmailRecipient));
                    }
                });
            }

            if (sorting)
            {
                SortRecipients();
            }
        }

        /// <summary>
        /// Puts editable recipients before read-only ones (false sorts before true), then named
        /// before unnamed, then orders by name and e-mail. Example: read-only Ann, an editable
        /// recipient with no name and editable Bob end up as Bob, the unnamed one, then Ann. A new
        /// list instance is assigned rather than sorting in place.
        /// </summary>
        private void SortRecipients()
        {
            _recipients = _recipients.OrderBy(x => x.IsReadOnly).ThenBy(x => String.IsNullOrEmpty(x.Name)).ThenBy(x => x.Name).ThenBy(x => x.Email).ToList();
        }

        private void RaisePaymentCanceledEvent(HistoricalPayment historicalPayment)
        {
            if (PaymentCanceled != null)
            {
                PaymentCanceled(this, historicalPayment);
            }
        }

        #region Helper method(s)

        /// <summary>
        /// Each raise helper invokes its event only when a handler is attached, passing this object
        /// as sender.
        /// </summary>
        private void RaisePaymentEmailRecipientAddedEvent(PaymentEmailRecipient recipient)
        {
            if (PaymentEmailRecipientAdded != null)
            {
                PaymentEmailRecipientAdded(this, recipient);
            }
        }

        private void RaisePaymentEmailRecipientRemovedEvent(PaymentEmailRecipient recipient, Int32 oldIndex)
        {
            if (PaymentEmailRecipientRemoved != null)
            {
                PaymentEmailRecipientRemoved(this, new CollectionItemRemoveEventArgs<PaymentEmailRecipient>(recipient, oldIndex));
            }
        }

        #region Generate HistoricalPaymentBookingSheetDefinitionGroups From Dictionary

        /// <summary>
        /// Turns each inner dictionary into one definition group, taking the definition from its
        /// first entry. First() is safe because every inner dictionary gets an order in the same
        /// step that creates it, so none is empty.
        /// </summary>
        private void GenerateHistoricalPaymentBookingSheetDefinitionGroupsFromDictionary
            (Dictionary<int, Dictionary<int, HistoricalPaymentFinalBookingSheetOrder>> groups)
        {
            // Group order follows Dictionary enumeration, which the Dictionary contract does not
            // promise to match insertion order.
            foreach (Dictionary<int, HistoricalPaymentFinalBookingSheetOrder> finalOrders in groups.Values)
            {
                HistoricalPaymentBookingSheetDefinitionGroup group =
                    new HistoricalPaymentBookingSheetDefinitionGroup(
                    finalOrders.First().Value.BookingSheetOrder.BookingSheetDefinition,
                    new CollectionPresenter<HistoricalPaymentFinalBookingSheetOrder>(
                        finalOrders.Values,
                        finalOrders.Count));

                this._historicalPaymentBookingSheetDefinitionGroups.Add(group);
            }
        }

        #endregion

        #region Generate HistoricalPaymentOrderTypeGroups From Dictionary

        /// <summary>
        /// Builds one order type group per type id, using the first order's business type for the
        /// codelist item and then adding every final order of that type.
        /// </summary>
        private void GenerateHistoricalPaymentOrderTypesGroupsFromDictionary
          (Dictionary<int, Dictionary<int, HistoricalPaymentFinalOrder>> groups)
        {
            foreach (KeyValuePair<int, Dictionary<int, HistoricalPaymentFinalOrder>> group in groups)
            {
                KeyValuePair<int, HistoricalPaymentFinalOrder> order = group.Value.First();

                HistoricalPaymentOrderTypeGroup typesGroups =
                    new HistoricalPaymentOrderTypeGroup(new CodelistItem(order.Value.FinalOrder.BlFinalOrder.Type));

                foreach (var paymentItem in group.Value)
                {
                    typesGroups.AddHistoricalPaymentFinalOrder(paymentItem.Value);
                }

                this._historicalPaymentOrderTypeGroups.Add(typesGroups);
            }
        }

        #endregion

        #region Generate HistoricalPaymentCompensationTypesGroups From Dictionary

        /// <summary>
        /// Applies the same pattern to compensations: the first compensation's business type names
        /// the group, and every final compensation in the inner dictionary is added to it.
        /// </summary>
        private void GenerateHistoricalPaymentCompensationTypesGroupsFromDictionary
            (Dictionary<int, Dictionary<int, HistoricalPaymentFinalCompensation>> groups)
        {
            foreach (KeyValuePair<int, Dictionary<int, HistoricalPaymentFinalCompensation>> group in groups)
            {
                KeyValuePair<int, HistoricalPaymentFinalCompensation> compensation = group.Value.First();

                HistoricalPaymentCompensationTypeGroup compensationsTypesGroups =
                    new HistoricalPaymentCompensationTypeGroup(new CodelistItem(compensation.Value.FinalCompensation.BlFinalCompensation.Type));

                foreach (var paymentItem in group.Value)
                {
                    compensationsTypesGroups.AddHistoricalPaymentFinalCompensation(paymentItem.Value);
                }

                this._historicalPaymentCompensationTypeGroups.Add(compensationsTypesGroups);
            }
        }

        #endregion

        #region Fill Dictionary For Booking Sheet Definition Group

        /// <summary>
        /// Builds the two-level map from definition id to order id to final booking sheet order,
        /// and adds each wrapped item to its order. The foreach casts every item to the booking
        /// sheet item class, which relies on the caller's type filter.
        /// </summary>
        private Dictionary<int, Dictionary<int, HistoricalPaymentFinalBookingSheetOrder>> FillDictionaryForBookingSheetDefinitionGroup(
                    IEnumerable<BlPayments.HistoricalPaymentItem> historicalPaymentItemCollection)
        {
            Dictionary<int, Dictionary<int, HistoricalPaymentFinalBookingSheetOrder>> groups =
                            new Dictionary<int, Dictionary<int, HistoricalPaymentFinalBookingSheetOrder>>();

            foreach (BlPayments.HistoricalPaymentBookingSheetItem historicalPaymentItem in historicalPaymentItemCollection)
            {
                Int32 bookingSheetDefinitionInternalId = historicalPaymentItem.BookingSheetOrder.BookingSheetDefinition.BookingSheetDefinitionInternalId;
                // Value throws InvalidOperationException if the booking sheet order internal id is
                // null.
                Int32 bookingSheetOrderInternalId = historicalPaymentItem.BookingSheetOrder.BookingSheetOrderInternalId.Value;

                HistoricalPaymentBookingSheetItem historicalPaymentBookingSheetItem =
                    HistoricalPaymentBookingSheetItem.Create(historicalPaymentItem, this._customer);

                Dictionary<int, HistoricalPaymentFinalBookingSheetOrder> bookingSheetDefinition =
                    AddDefinitionGroupIfNeeded(
                        groups,
                        bookingSheetDefinitionInternalId);

                // For an order id seen before, this returns the existing wrapper, so all items of
                // one order collect under one final order.
                HistoricalPaymentFinalBookingSheetOrder bookingSheet =
                    AddBookingSheetOrderToDefinitionGroupIfNeeded(
                        bookingSheetDefinition,
                        bookingSheetOrderInternalId,
                        historicalPaymentItem);

                // The wrapped item is added to its final order whether that order was just created
                // or already existed.
                bookingSheet.AddHistoricalPaymentBookingSheetItem(historicalPaymentBookingSheetItem);
            }

            return groups;
        }

        #region Helper method(s)

        /// <summary>
        /// Returns the inner dictionary for the definition id, creating and registering an empty
        /// one the first time the id appears.
        /// </summary>
        private Dictionary<int, HistoricalPaymentFinalBookingSheetOrder> AddDefinitionGroupIfNeeded(
            Dictionary<int, Dictionary<int, HistoricalPaymentFinalBookingSheetOrder>> allGroups,
            int bookingSheetDefinitionInternalId)
        {
            Dictionary<int, HistoricalPaymentFinalBookingSheetOrder> definitionGroup;

            if (allGroups.ContainsKey(bookingSheetDefinitionInternalId))
            {
                definitionGroup = allGroups[bookingSheetDefinitionInternalId];
            }
            else
            {
                definitionGroup = new Dictionary<int, HistoricalPaymentFinalBookingSheetOrder>();
                allGroups.Add(bookingSheetDefinitionInternalId, definitionGroup);
            }

            return definitionGroup;
        }

        /// <summary>
        /// Creates the final booking sheet order from the first item seen for that order id,
        /// choosing the factory by booking sheet type. Later items with the same id reuse it.
        /// </summary>
        private HistoricalPaymentFinalBookingSheetOrder AddBookingSheetOrderToDefinitionGroupIfNeeded(
            Dictionary<int, HistoricalPaymentFinalBookingSheetOrder> definitionGroup,
            int bookingSheetOrderInternalId,
            BlPayments.HistoricalPaymentBookingSheetItem historicalPaymentItem)
        {
            HistoricalPaymentFinalBookingSheetOrder bookingSheet;

            if (definitionGroup.ContainsKey(bookingSheetOrderInternalId))
            {
                bookingSheet = definitionGroup[bookingSheetOrderInternalId];
            }
            else
            {
                switch (historicalPaymentItem.BookingSheetOrder.Type)
                {
                    case BookingSheetType.Official:
                        bookingSheet = new HistoricalPaymentFinalBookingSheetOrder(
                            FinalOfficialBookingSheetOrder.Create(
                                (BlBookingSheetOrders.FinalOfficialBookingSheetOrder)historicalPaymentItem.BookingSheetOrder,
                                _customer.BlCustomer));
                        break;
                    case BookingSheetType.ConfirmedSuggested:
                        bookingSheet = new HistoricalPaymentFinalBookingSheetOrder(
                            FinalConfirmedSuggestedBookingSheetOrder.Create(
                                (BlBookingSheetOrders.FinalConfirmedSuggestedBookingSheetOrder)historicalPaymentItem.BookingSheetOrder,
                                _customer.BlCustomer));
                        break;
                    default:
                        // Any booking sheet type other than Official and ConfirmedSuggested
                        // throws, which aborts the whole grouping.
                        throw new Exception(
                            String.Format(
                                "Unable to proces type '{0}'!",
                                historicalPaymentItem.BookingSheetOrder.Type.ToString()
                            ));
                }

                definitionGroup.Add(bookingSheetOrderInternalId, bookingSheet);
            }

            return bookingSheet;
        }

        #endregion

        #endregion

        #region Fill Dictionary For Order Type Group

        /// <summary>
        /// Order counterpart of the booking sheet fill: the outer key is the order's codelist type
        /// id and the inner key is the order internal id.
        /// </summary>
        private Dictionary<int, Dictionary<int, HistoricalPaymentFinalOrder>> FillDictionaryForOrderTypeGroup(
            IEnumerable<BlPayments.HistoricalPaymentItem> historicalPaymentItemCollection)
        {
            Dictionary<int, Dictionary<int, HistoricalPaymentFinalOrder>> groups =
                            new Dictionary<int, Dictionary<int, HistoricalPaymentFinalOrder>>();

            foreach (BlPayments.HistoricalPaymentOrderItem historicalPaymentItem in historicalPaymentItemCollection)
            {
                // Orders without a type all share the key -1, so together they form one group.
                Int32 orderTypeId = historicalPaymentItem.FinalOrder.Type != null ? historicalPaymentItem.FinalOrder.Type.CodelistItemInternalId : -1;

                HistoricalPaymentOrderItem historicalPaymentOrderItem =
                    HistoricalPaymentOrderItem.Create(historicalPaymentItem);

                Dictionary<int, HistoricalPaymentFinalOrder> orderTypeGroup =
                    AddOrderTypeGroupIfNeeded(
                        groups,
                        orderTypeId);

                // Returns the existing final order for this order id, or a new one created from
                // this item.
                HistoricalPaymentFinalOrder order =
                    AddOrderToOrderTypeGroupIfNeeded(
                        orderTypeGroup,
                        historicalPaymentItem);

                order.AddHistoricalPaymentOrderItem(historicalPaymentOrderItem);
            }

            return groups;
        }

        #region Fill Dictionary For Compensation Type Group

        /// <summary>
        /// Compensation counterpart of the fill: the outer key is the codelist type id and the
        /// inner key is the compensation internal id.
        /// </summary>
        private Dictionary<int, Dictionary<int, HistoricalPaymentFinalCompensation>> FillDictionaryForCompensationTypeGroup(
             IEnumerable<BlPayments.HistoricalPaymentItem> historicalPaymentItemCollection)
        {
            Dictionary<int, Dictionary<int, HistoricalPaymentFinalCompensation>> groups =
                            new Dictionary<int, Dictionary<int, HistoricalPaymentFinalCompensation>>();

            foreach (BlPayments.HistoricalPaymentCompensatedItem historicalPaymentItem in historicalPaymentItemCollection)
            {
                // Compensations without a type all share the key -1 and form one group.
                Int32 compensationTypeId = historicalPaymentItem.FinalCompensation.Type != null ? historicalPaymentItem.FinalCompensation.Type.CodelistItemInternalId : -1;

                HistoricalPaymentCompensationItem historicalPaymentCompensationItem =
                    HistoricalPaymentCompensationItem.Create(historicalPaymentItem);

                Dictionary<int, HistoricalPaymentFinalCompensation> compensationTypeGroup =
                    AddCompensationTypeGroupIfNeeded(
                        groups,
                        compensationTypeId);

                HistoricalPaymentFinalCompensation compensation =
                    AddCompensationToCompensationTypeGroupIfNeeded(
                        compensationTypeGroup,
                        historicalPaymentItem);

                compensation.AddHistoricalPaymentCompensationItem(historicalPaymentCompensationItem);
            }

            return groups;
        }

        #endregion

        #region Helper method(s)

        /// <summary>
        /// The same get-or-create step as AddDefinitionGroupIfNeeded, keyed by compensation type
        /// id.
        /// </summary>
        private Dictionary<int, HistoricalPaymentFinalCompensation> AddCompensationTypeGroupIfNeeded(
            Dictionary<int, Dictionary<int, HistoricalPaymentFinalCompensation>> allGroups,
            Int32 typeId)
        {
            Dictionary<int, HistoricalPaymentFinalCompensation> typeGroup;

            if (allGroups.ContainsKey(typeId))
            {
                typeGroup = allGroups[typeId];
            }
            else
            {
                typeGroup = new Dictionary<int, HistoricalPaymentFinalCompensation>();
                allGroups.Add(typeId, typeGroup);
            }

            return typeGroup;
        }

        /// <summary>
        /// A get-or-create step keyed by the compensation internal id. The final compensation
        /// wrapper is built from the first item seen for that id.
        /// </summary>
        private HistoricalPaymentFinalCompensation AddCompensationToCompensationTypeGroupIfNeeded(
            Dictionary<int, HistoricalPaymentFinalCompensation> compensationTypeGroup,
            BlPayments.HistoricalPaymentCompensatedItem historicalPaymentItem)
        {
            Int32 compensationId = historicalPaymentItem.FinalCompensation.CompensationInternalId;

            HistoricalPaymentFinalCompensation compensation;

            if (compensationTypeGroup.ContainsKey(compensationId))
            {
                compensation = compensationTypeGroup[compensationId];
            }
            else
            {
                compensation = new HistoricalPaymentFinalCompensation(
                    new FinalCompensation(historicalPaymentItem.FinalCompensation));

                compensationTypeGroup.Add(compensationId, compensation);
            }

            return compensation;
        }

        #endregion

        #region Helper method(s)

        /// <summary>
        /// Gets or creates the inner dictionary for an order type id.
        /// </summary>
        private Dictionary<int, HistoricalPaymentFinalOrder> AddOrderTypeGroupIfNeeded(
            Dictionary<int, Dictionary<int, HistoricalPaymentFinalOrder>> allGroups,
            Int32 typeId)
        {
            Dictionary<int, HistoricalPaymentFinalOrder> typeGroup;

            if (allGroups.ContainsKey(typeId))
            {
                typeGroup = allGroups[typeId];
            }
            else
            {
                typeGroup = new Dictionary<int, HistoricalPaymentFinalOrder>();
                allGroups.Add(typeId, typeGroup);
            }

            return typeGroup;
        }

        private HistoricalPaymentFinalOrder AddOrderToOrderTypeGroupIfNeeded(
            Dictionary<int, HistoricalPaymentFinalOrder> orderTypeGroup,
            BlPayments.HistoricalPaymentOrderItem historicalPaymentItem)
        {
            // Value throws InvalidOperationException if the order internal id is null. Otherwise a
            // new final order is built from the first item seen with this id.
            Int32 orderId = historicalPaymentItem.FinalOrder.OrderInternalId.Value;

            HistoricalPaymentFinalOrder order;

            if (orderTypeGroup.ContainsKey(orderId))
            {
                order = orderTypeGroup[orderId];
            }
            else
            {
                order = new HistoricalPaymentFinalOrder(
                    new FinalOrder(historicalPaymentItem.FinalOrder));

                orderTypeGroup.Add(orderId, order);
            }

            return order;
        }

        #endregion

        #endregion

        #endregion
    }
}
