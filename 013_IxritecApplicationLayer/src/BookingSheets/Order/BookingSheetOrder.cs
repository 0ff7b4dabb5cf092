/*
 * Abstract application-layer booking-sheet order that wraps a business-layer order for a given
 * customer. Subclasses supply the order type, the business recipient collection, printability and
 * the unpaid rebate. Each subclass calls InitBaseProperties to resolve the definition and copy the
 * field labels. Email recipients are cached in _recipients, which is filled lazily from the
 * subclass's collection on CustomTaskScheduler. Adding or removing a recipient updates both the
 * business collection and the cache, then raises an event whose index matches the cache.
 * RevertRecipientsChanges drops the cache so the next access reloads it.
 */
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Customers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using CustomerContact = Ixritec.ApplicationLayer.Customers.CustomerContact;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    public abstract class BookingSheetOrder : BookingSheetItem
    {
        /// <summary>
        /// The customer passed at construction is used for definitions and contact lookups. This is
        /// separate from _bookingSheetOrder.Customer, which GetCustomerAsync reads.
        /// </summary>
        private readonly BusinessLayer.Customers.Customer _customer;
        /// <summary>
        /// Not readonly, so UpdateAfterRevertChanges can swap in a replacement business order.
        /// </summary>
        protected BusinessLayer.BookingSheets.Order.BookingSheetOrder _bookingSheetOrder;
        /// <summary>
        /// Null means not loaded yet. Once loaded it is the list whose positions the Added and
        /// Removed events report.
        /// </summary>
        private List<BookingSheetOrderRecipient> _recipients;
        /// <summary>
        /// Stays null until InitBaseProperties runs, and also stays null when the business
        /// definition is neither Official nor Suggested.
        /// </summary>
        private Definition.BookingSheetDefinition _bookingSheetDefinition;

        protected BookingSheetOrder(BusinessLayer.BookingSheets.Order.BookingSheetOrder bookingSheetOrder, BusinessLayer.Customers.Customer customer)
        {           
            _bookingSheetOrder = bookingSheetOrder;
            _customer = customer;
        }

        public event EventHandler<CollectionItemAddEventArgs<BookingSheetOrderRecipient>> BookingSheetOrderRecipientAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<BookingSheetOrderRecipient>> BookingSheetOrderRecipientRemoved;

        public override Definition.BookingSheetDefinition BookingSheetDefinition
        {
            get { return _bookingSheetDefinition; }
        }

        public override BookingSheetItemType BookingSheetItemType
        {
            get { return Order.BookingSheetItemType.BookingSheetOrder; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? ConfirmedRebate
        {
            get { return _bookingSheetOrder.ConfirmedRebate; }
        }

        public decimal? ConfirmedValue
        {
            get { return _bookingSheetOrder.ConfirmedValue; }
        }

        public abstract BookingSheetOrderType Type { get; }
        /// <summary>
        /// These labels come from static values on the business order class and are copied in
        /// InitBaseProperties. They are null before that call.
        /// </summary>
        public string Codelist1Label { get; private set; }
        public string Codelist2Label { get; private set; }
        public string Codelist3Label { get; private set; }
        public string Codelist4Label { get; private set; }
        public string Codelist5Label { get; private set; }
        public string Codelist6Label { get; private set; }

        public string TextFieldLabel { get; private set; }
        public string DecimalFieldLabel { get; private set; }
        public string IntegerFieldLabel { get; private set; }

        public string TextFieldLabel2 { get; private set; }
        public string DecimalFieldLabel2 { get; private set; }
        public string IntegerFieldLabel2 { get; private set; }

        
        public int? BookingSheetOrderInternalId
        {
            get { return _bookingSheetOrder.BookingSheetOrderInternalId; }
        }
        

        /// <summary>
        /// The wrapper is built inside the scheduled delegate. The result stays null when the
        /// business order has no customer.
        /// </summary>
        public async Task<Customers.Customer> GetCustomerAsync()
        {
            Customers.Customer result = null;

            await CustomTaskScheduler.Schedule(delegate
            {
                if (_bookingSheetOrder.Customer != null)
                {
                    result = new Customers.Customer(_bookingSheetOrder.Customer);
                }
            });

            return result;
        }

        /// <summary>
        /// Returns contact-type relations of the constructor's customer for the current user. A
        /// null, empty or whitespace-only search text applies no full-text filter.
        /// </summary>
        protected async Task<CollectionPresenter<CustomerContact>> GetCustomerContacts(string searchText)
        {
            var customerContacts = new List<CustomerContact>();

            await CustomTaskScheduler.Schedule(delegate
            {
                var relations = _customer.GetRelationsFromCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser, true);

                var filter = new BusinessLayer.Customers.RelationFromCustomerCollectionFilterBuilder();
                filter.FilterRelationshipsToContact();
                if (!string.IsNullOrWhiteSpace(searchText))
                    filter.FilterCustomersUsingFulltext(searchText);
                
                relations.LoadItems(filter);

                // Each relation left after FilterRelationshipsToContact is cast to
                // CustomerToContactRelation; a relation of any other type would throw
                // InvalidCastException here.
                customerContacts.AddRange(relations.Select(x => new CustomerContact(((Ixritec.BusinessLayer.Customers.CustomerToContactRelation)x).Contact)));
            });

            return new CollectionPresenter<CustomerContact>(customerContacts);
        }

        public async Task<CollectionPresenter<Customers.Contact>> GetAvailableContactsAsync(Customers.Customer customer, string searchString)
        {
            List<Customers.Contact> availableContacts = null;
            await CustomTaskScheduler.Schedule(delegate
            {
                // Existing recipients are read from the business collection and turned into
                // EmailRecipient values, so GetAvailableContacts can leave them out of the
                // results. Create and remove update this collection as well as the cache, so both
                // agree.
                if (!BookingSheetOrderRecipientCollection.IsLoaded) BookingSheetOrderRecipientCollection.LoadItems();
                var recipientsToFilterList = BookingSheetOrderRecipientCollection.Select(x => new EmailRecipient(x)).ToList();
                availableContacts = customer.GetAvailableContacts(recipientsToFilterList, searchString);
            });

            return new CollectionPresenter<Customers.Contact>(availableContacts);
        }

        public async Task<CollectionPresenter<BookingSheetOrderRecipient>> GetRecipientsAsync()
        {
            // Only this path sorts. Each call re-sorts and replaces the cached list, so indices
            // reported in earlier events refer to the previous order.
            await InitRecipientCollectionIfNeededAsync(true);

            return new CollectionPresenter<BookingSheetOrderRecipient>(_recipients);
        }

        public async Task RemoveRecipientAsync(BookingSheetOrderRecipient recipient)
        {
            // Read-only recipients are rejected before anything is loaded or changed.
            if (recipient.IsReadOnly)
            {
                throw new InvalidOperationException("Can not remove readonly recipient");
            }
            // The cache is loaded first so the index lookup below works. The index is taken before
            // removal, so the event reports the position the recipient had. It is -1 if the
            // recipient isn't found by Equals.
            await InitRecipientCollectionIfNeededAsync();
            BookingSheetOrderRecipientCollection.RemoveItem(recipient.BlBookingSheetOrderRecipient);

            var oldIndex = _recipients.IndexOf(recipient);
            _recipients.Remove(recipient);
            OnBookingSheetOrderRecipientRemoved(recipient, oldIndex);
        }

        public async Task<BookingSheetOrderRecipient> CreateRecipientAsync(string email)
        {
            await InitRecipientCollectionIfNeededAsync();
            var recipient = new BookingSheetOrderRecipient(BookingSheetOrderRecipientCollection.AddItem(email));
            // New recipients go to the front, matching the fixed index 0 in the Added event. They
            // stay there until the next GetRecipientsAsync sort moves them.
            _recipients.Insert(0, recipient);
            OnBookingSheetOrderRecipientAdded(recipient);

            return recipient;
        }

        public async Task<BookingSheetOrderRecipient> CreateRecipientAsync(Customers.Contact contact)
        {
            await InitRecipientCollectionIfNeededAsync();
            var recipient = new BookingSheetOrderRecipient(BookingSheetOrderRecipientCollection.AddItem(contact.BlContact));
            _recipients.Insert(0, recipient);
            OnBookingSheetOrderRecipientAdded(recipient);

            return recipient;
        }

        internal void RevertRecipientsChanges()
        {
            // Drops the cached list without touching the business collection; the next access
            // rebuilds it from BookingSheetOrderRecipientCollection.
            _recipients = null;
        }

        protected void UpdateAfterRevertChanges(BusinessLayer.BookingSheets.Order.BookingSheetOrder suggestedBookingSheetOrder)
        {
            // Only the wrapped order is replaced. The definition and labels set by
            // InitBaseProperties are not recomputed here.
            _bookingSheetOrder = suggestedBookingSheetOrder;
        }

        
        protected abstract BusinessLayer.BookingSheets.Order.BookingSheetOrderRecipientCollection BookingSheetOrderRecipientCollection { get; }

        private async Task InitRecipientCollectionIfNeededAsync(bool sorting = false)
        {
            // The load happens only when the cache is null. Sorting runs afterwards on request,
            // even when the cache was already filled.
            if (_recipients == null)
            {
                    await CustomTaskScheduler.Schedule(delegate
                    {
                        var recipientCollection = BookingSheetOrderRecipientCollection;
                        if (!recipientCollection.IsLoaded)
                            recipientCollection.LoadItems();
                        
                        // Each business recipient gets a fresh wrapper on every reload, so
                        // wrappers from before RevertRecipientsChanges are not the same instances.
                        _recipients = recipientCollection.Select(x => new BookingSheetOrderRecipient(x)).ToList();
                    });
            }
            if(sorting)
            {                                
                SortRecipients();
            }
        }

        private void SortRecipients()
        {
            // Editable recipients come before read-only ones, and within each group named ones
            // come before unnamed ones, then by name, then by email. For example, [read-only
            // "Ann", editable "", editable "Bob"] becomes "Bob", "", "Ann".
            _recipients = _recipients.OrderBy(x=>x.IsReadOnly)
                                     .ThenBy(x=> String.IsNullOrEmpty(x.Name))
                                     .ThenBy(x => x.Name)
                                     .ThenBy(x => x.Email).ToList();
        }

        /// <summary>
        /// Subclasses must call this after construction; otherwise BookingSheetDefinition and every
        /// label stay null.
        /// </summary>
        protected void InitBaseProperties()
        {
            if (_bookingSheetOrder.BookingSheetDefinition != null)
            {
                if (_bookingSheetOrder.BookingSheetDefinition.Type == BusinessLayer.BookingSheets.Definition.BookingSheetType.Official)
                    _bookingSheetDefinition = OfficialBookingSheetDefinition.Create((Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition)_bookingSheetOrder.BookingSheetDefinition, _customer);
                else if (_bookingSheetOrder.BookingSheetDefinition.Type == BusinessLayer.BookingSheets.Definition.BookingSheetType.Suggested)
                    _bookingSheetDefinition = SuggestedBookingSheetDefinition.Create((Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition)_bookingSheetOrder.BookingSheetDefinition, _customer);
            }
            
            Codelist1Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist1Label;
            Codelist2Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist2Label;
            Codelist3Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist3Label;
            Codelist4Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist4Label;
            Codelist5Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist5Label;
            Codelist6Label = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.Codelist6Label;

            TextFieldLabel = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.TextFieldLabel;
            DecimalFieldLabel = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.DecimalFieldLabel;
            IntegerFieldLabel = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.IntegerFieldLabel;

            TextFieldLabel2 = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.TextFieldLabel2;
            DecimalFieldLabel2 = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.DecimalFieldLabel2;
            IntegerFieldLabel2 = Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrder.IntegerFieldLabel2;
        }


        public abstract Task<bool> CanPrintAsync();
        internal abstract decimal GetUnpaidConfirmedRebate();


        /// <summary>
        /// Always reports index 0, because CreateRecipientAsync inserts at the front of the cache.
        /// </summary>
        private void OnBookingSheetOrderRecipientAdded(BookingSheetOrderRecipient recipient)
        {
            if (BookingSheetOrderRecipientAdded != null)
            {
                BookingSheetOrderRecipientAdded(this,
                    new CollectionItemAddEventArgs<BookingSheetOrderRecipient>(recipient, 0));
            }
        }


        private void OnBookingSheetOrderRecipientRemoved(BookingSheetOrderRecipient recipient, int oldIndex)
        {
            if (BookingSheetOrderRecipientRemoved != null)
            {
                BookingSheetOrderRecipientRemoved(this,
                    new CollectionItemRemoveEventArgs<BookingSheetOrderRecipient>(recipient, oldIndex));
            }
        }      
    }

    /// <summary>
    /// Plain holder pairing an order with the order that was canceled; both are set once in the
    /// constructor.
    /// </summary>
    internal class BookingSheetOrderCanceledEventHandler
    {
        internal BookingSheetOrderCanceledEventHandler(BookingSheetOrder sourceBookingSheetOrder, BookingSheetOrder canceledOrder)
        {
            SourceBookingSheetOrder = sourceBookingSheetOrder;
            CanceledOrder = canceledOrder;
        }

        internal BookingSheetOrder SourceBookingSheetOrder { get; private set; }

        internal BookingSheetOrder CanceledOrder { get; private set; }
    }
}
