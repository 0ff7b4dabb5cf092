/*
 * Gives the UI one filtered and sorted contact collection, page by page. GetCustomerContactsAsync
 * wraps a range of the loaded collection and remembers that page and its start index, and
 * GetContactAsync and the creation handling both use that cached page. After a contact is created,
 * the presenter reloads all contacts with the same filter, sortings and onlyDefaultSt value, and
 * rebinds the cached wrappers to the new business objects. It then inserts the new contact into
 * the page when its position falls inside it and raises ContactAdded on the UI context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Users;
using BlCustomerContact = Ixritec.BusinessLayer.Customers.CustomerContact;
using BlCustomerContactCollection = Ixritec.BusinessLayer.Customers.CustomerContactCollection;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Prezentér zákazníků.
    /// </summary>
    public class CustomerContactListPresenter
    {
        /// <summary>
        /// Used for paging and for the id lookup. Reloads do not replace it, because they work on
        /// separately fetched collections.
        /// </summary>
        private readonly BlCustomerContactCollection _loadedCustomerContactCollection;

        private readonly bool _isAnyFilterActive;

        private readonly BusinessLayer.Customers.CustomerContactCollectionFilterBuilder _customerContactFilter;
        private readonly BusinessLayer.Customers.CustomerContactSorting[] _sortings;
        private readonly bool _onlyDefaultSt;
        /// <summary>
        /// Starts at the loaded count and goes up through IncrementCount when a new contact is
        /// saved, so it can be ahead of the loaded collection.
        /// </summary>
        private int _count;
        /// <summary>
        /// Wrappers of the last requested page; null until GetCustomerContactsAsync has run.
        /// </summary>
        private List<CustomerContact> _customerContacts;
        private int _customerContactsStartIndex;

        internal CustomerContactListPresenter(BlCustomerContactCollection loadedCustomerContactCollection,
            bool isAnyFilterActive,
            BusinessLayer.Customers.CustomerContactCollectionFilterBuilder customerContactFilter,
            BusinessLayer.Customers.CustomerContactSorting[] sortings,
            bool onlyDefaultSt)
        {
            _loadedCustomerContactCollection = loadedCustomerContactCollection;
            _count = _loadedCustomerContactCollection.Count();

            _isAnyFilterActive = isAnyFilterActive;
            _customerContactFilter = customerContactFilter;
            _sortings = sortings;
            _onlyDefaultSt = onlyDefaultSt;
        }

        /// <summary>
        /// Event několikacestný event pro vytvoření kontaktu.
        /// </summary>
        public event EventHandler<CollectionItemAddEventArgs<CustomerContact>> ContactAdded;

        /// <summary>
        /// Příznak, zda je aktivní alespoň jeden filtr.
        /// </summary>
        public bool IsAnyFilterActive { get { return _isAnyFilterActive; } }

        /// <summary>
        /// Rozsah zaznamů, které je nutné zobrazit v UI.
        /// </summary>
        public int Count { get { return _count; } }

        /// <summary>
        /// Vrátí zákazníky v rozsahu startIndex a length vrací je v prezenteru.
        /// </summary>
        public async Task<CollectionPresenter<CustomerContact>> GetCustomerContactsAsync(int startIndex, int length)
        {
            if (startIndex < 0)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            var customerContacts = new List<CustomerContact>();

            await CustomTaskScheduler.Schedule(() =>
            {

                // The end is clamped to the collection size. For example, with 30 contacts,
                // startIndex 20 and length 20 give endIndex 30 and a page of ten contacts. A start
                // at or past the end, or a negative length, gives an empty page.
                var endIndex = Math.Min(_loadedCustomerContactCollection.Count(), startIndex + length);
                for (var i = startIndex; i < endIndex; i++)
                {
                    customerContacts.Add(new CustomerContact(_loadedCustomerContactCollection.GetContact(i), this));
                }
                _customerContacts = customerContacts;
                _customerContactsStartIndex = startIndex;
            });
            return new CollectionPresenter<CustomerContact>(customerContacts);
        }


        /// <summary>
        /// Metoda pro nalezení kontaktu podle ID.
        /// </summary>
        /// <param name="internalId">InternalID kontaktu.</param>
        public async Task<CustomerContact> GetContactAsync(int internalId)
        {
            // Checks the cached page first; on a miss it searches the whole loaded collection and
            // returns null when the id is not there.
            var result = _customerContacts?.FirstOrDefault(x => x.InternalId == internalId);

            if (result == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var blCustomerContact = _loadedCustomerContactCollection.GetContactByInternalId(internalId);

                    if (blCustomerContact != null)
                    {
                        result = new CustomerContact(blCustomerContact, this);
                    }
                });
            }

            return result;
        }

        internal void RaiseCustomerContactOnCreatedEvent(CustomerContact customerContact)
        {
            // Fetched fresh instead of reusing the loaded collection, so the new contact's
            // position reflects the current data.
            BlCustomerContactCollection customerContactCollection = ApplicationSessionContext.Instance.CurrentUser.BlUser.GetAllContacts(_onlyDefaultSt);

            int newIndex = -1;

            LoadAndReasignBlObjectsToContacts(customerContactCollection);

            var list = customerContactCollection.ToList();

            // ContactInternalId throws for an unsaved contact, so this must only run after the
            // save has given the contact an id.
            newIndex = list.FindIndex(x => x.ContactInternalId == customerContact.ContactInternalId);

            var hanlder = ContactAdded;
            if (newIndex >= 0 && hanlder != null)
            {
                if (_customerContacts != null)
                {
                    // Position relative to the cached page. For a page that starts at 20 and holds
                    // 10 items, newIndex 25 inserts at 5 and newIndex 30 gives 10, which equals
                    // Count and appends. newIndex 15 is negative and leaves the page alone, but
                    // the event is still raised.
                    var pageIndex = newIndex - _customerContactsStartIndex;
                    if (pageIndex >= 0 && pageIndex <= _customerContacts.Count)
                        _customerContacts.Insert(pageIndex, customerContact);
                }
                // The handler copy taken above runs through the session's UI context and receives
                // the index in the full sorted list.
                ApplicationSessionContext.Instance.PostInUiContext(() => hanlder(this, new CollectionItemAddEventArgs<CustomerContact>(customerContact, newIndex)));
            }
        }

        internal void IncrementCount()
        {
            _count++;
        }

        internal async Task RevertChangesAsync()
        {
            var user = ApplicationSessionContext.Instance.CurrentUser;

            //načti filtrované zákaznický do pomocné kolekce
            await CustomTaskScheduler.Schedule(() =>
            {
                BlCustomerContactCollection loadedNewCustomerCollection = user.BlUser.GetAllContacts(_onlyDefaultSt);

                LoadAndReasignBlObjectsToContacts(loadedNewCustomerCollection);
            });
        }

        private void LoadAndReasignBlObjectsToContacts(BlCustomerContactCollection customerContactCollection)
        {
            customerContactCollection.LoadItems(_customerContactFilter, _sortings);

            // reasign all CL objects to new BL objects
            if (_customerContacts != null)
            {
                foreach (var customerContact in _customerContacts)
                {
                    // Every contact on the cached page must have a matching id in the reloaded
                    // collection, because First throws when no item matches.
                    customerContact.BlCustomerContact = customerContactCollection.First(x => x.ContactInternalId.Value == customerContact.ContactInternalId);
                }
            }
        }
    }
}
