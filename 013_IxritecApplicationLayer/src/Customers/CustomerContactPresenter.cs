/*
 * Holds the user's current contact filter and sorting and builds CustomerContactListPresenter
 * instances from them. SetCustomerContactSorting and SetCustomerContactFilterAsync only change
 * this state. A later GetCustomerContactsAsync call loads the user's contacts with that state and
 * hands the filter builder and the sortings to the new list presenter for its reloads. The class
 * also lists the available filters and sortings and reads the contact privacy policy settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers.Filters;
using BlCustomerContactCollection = Ixritec.BusinessLayer.Customers.CustomerContactCollection;

namespace Ixritec.ApplicationLayer.Customers
{
    /// <summary>
    /// Prezentér pracující se zákazníkam.
    /// </summary>
    public class CustomerContactPresenter
    {
        private BusinessLayer.Customers.CustomerContactCollectionFilterBuilder _filter;
        private bool _isAnyFilterActive;

        private CustomerContactSorting _currentSorting;

        /// <summary>
        /// Konstruktor ktorý inicializuje prezentér na zajišťení zápisu s výpisem zákazníků.
        /// </summary>
        public CustomerContactPresenter()
        {
            // The initial state is no active filter, sorting by surname ascending, and an empty
            // filter builder.
            _isAnyFilterActive = false;
            _currentSorting = CustomerContactSorting.SurnameAscending;
            _filter = new BusinessLayer.Customers.CustomerContactCollectionFilterBuilder();
        }

        /// <summary>
        /// Vrátí zákaznické podle zvoleného filtru v prezenteru pokud je prázdný filtr vracia všetky kontakty.
        /// </summary>
        /// <param name="newCollection">Determinuje zda-li sa vráti nová kolekcia</param>
        public async Task<CustomerContactListPresenter> GetCustomerContactsAsync(bool newCollection = false)
        {
            var user = ApplicationSessionContext.Instance.CurrentUser;

            // The flag passed to GetAllContacts is true when the contacts module is disabled. The
            // list presenter keeps it so that its reloads fetch the same set.
            var onlyDefaultSt = !ApplicationSessionContext.Instance.OneCodebaseModulesConfiguration.IsContactsModuleEnabled;

            // The chosen sorting comes first, with name and title ascending after it as
            // tie-breakers. The cast relies on the application and business sorting enums having
            // the same numeric values.
            var sortings = new BusinessLayer.Customers.CustomerContactSorting[]
                {
                    (BusinessLayer.Customers.CustomerContactSorting)_currentSorting,
                    BusinessLayer.Customers.CustomerContactSorting.NameAscending,
                    BusinessLayer.Customers.CustomerContactSorting.TitleAscending
                };

            CustomerContactListPresenter result = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // vytvor pomocnou kolekci pouzivatelovych zákazníkov
                BlCustomerContactCollection loadedCustomerCollection = user.BlUser.GetAllContacts(onlyDefaultSt);

                // With newCollection, the items are loaded into a clone, and the instance returned
                // by GetAllContacts is not touched by this LoadItems call.
                if (newCollection)
                {
                    loadedCustomerCollection = loadedCustomerCollection.Clone();
                }

                loadedCustomerCollection.LoadItems(_filter, sortings);

                // The list presenter gets this builder instance and this sortings array. A later
                // filter change creates a new builder, so this presenter keeps the criteria it was
                // given.
                result = new CustomerContactListPresenter(loadedCustomerCollection, _isAnyFilterActive, _filter, sortings, onlyDefaultSt);
            });

            return result;
        }

        /// <summary>
        /// Dostupné filtre pre filtrovanie zákazníkov.
        /// </summary>
        public async Task<CollectionPresenter<CustomerContactFilter>> GetAvailableCustomerContactFiltersAsync()
        {
            var customerContactFilters = new List<CustomerContactFilter>();

            var relationItems = new List<CodelistItem>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // The relationship values are loaded inside the scheduled work and wrapped as
                // codelist items for the relation filter.
                var codelistItems = BusinessLayer.Customers.ContactToCustomerRelation.RelationshipPossibleValues;
                codelistItems.LoadItems();
                foreach (var item in codelistItems)
                {
                    relationItems.Add(new CodelistItem(item));
                }
            });

            // The relation-type filter is the only one offered. It is removed from the result when
            // HasAvailableItems is false, so an empty relationship list gives an empty collection.
            customerContactFilters.Add(new CustomerRelationTypeCustomerContactFilter(relationItems));
            
            //Odstranenie neaktivnych filtrov
            return new CollectionPresenter<CustomerContactFilter>(customerContactFilters.Where(x => x.HasAvailableItems).ToList());
        }

        /// <summary>
        /// Vrací dostupná třídění zákazníků.
        /// </summary>
        public IEnumerable<CustomerContactSorting> GetAvailableSortings()
        {
            // Six options, each field in both directions; every call returns a new list.
            return new[]
                {
                    CustomerContactSorting.SurnameAscending,
                    CustomerContactSorting.SurnameDescending,
                    CustomerContactSorting.NameAscending,
                    CustomerContactSorting.NameDescending,
                    CustomerContactSorting.TitleAscending,
                    CustomerContactSorting.TitleDescending
                }.ToList();
        }

        /// <summary>
        /// Nastaví třídění zákazníků na prezenteru.
        /// </summary>
        /// <param name="customerContactSorting">Třídění zákazníků.</param>
        public void SetCustomerContactSorting(CustomerContactSorting customerContactSorting)
        {
            // Takes effect only on the next GetCustomerContactsAsync; existing list presenters
            // keep their own sortings.
            _currentSorting = customerContactSorting;
        }

        /// <summary>
        /// Nastaví filtr zákazníků na prezenteru.
        /// </summary>
        /// <param name="fulltextSearch">Fulltext hledání.</param>
        /// <param name="customerContactFiltersFilters">Filtr zákazníků.</param>
        public async Task SetCustomerContactFilterAsync(string fulltextSearch, IEnumerable<CustomerContactFilter> customerContactFiltersFilters)
        {
            var isAnyFilterActive = false;

            // A new builder replaces the old one, so earlier criteria are discarded instead of
            // piling up.
            _filter = new BusinessLayer.Customers.CustomerContactCollectionFilterBuilder();

            // fulltext
            if (!string.IsNullOrWhiteSpace(fulltextSearch))
            {
                _filter.FilterCustomersUsingFulltext(fulltextSearch);
                isAnyFilterActive = true;
            }

            // vzatah k objektu
            if (customerContactFiltersFilters != null)
            {
                foreach (var filter in customerContactFiltersFilters)
                {
                    // A filter marks the set as active only when its SetFilter returns true. A
                    // null filter list leaves the fulltext text as the only thing that can set the
                    // flag.
                    if (await filter.SetFilter(_filter))
                    {
                        isAnyFilterActive = true;
                    }
                }
            }
            // Assigned at the end, so the flag reflects only this call. For example, blank text
            // and no filter returning true give false.
            _isAnyFilterActive = isAnyFilterActive;
        }

        /// <summary>
        /// Nové odstránené Privacy Policy. Preto musel vzniknout nový poskytovatel nastavenia pre kontakty
        /// </summary>
        public async Task<CustomerContactPrivacyPolicyConfiguration> GetPrivacyPolicyConfigurationAsync()
        {
            // Url is always set, but the two flags are read only for a non-blank URL and stay
            // false otherwise.
            var privacyPolicy = new CustomerContactPrivacyPolicyConfiguration();

            var privacyPolicyConfiguration = new Core.PrivacyPolicyConfiguration();

            privacyPolicy.Url = await privacyPolicyConfiguration.GetUrlLinkAsync();
            if (!string.IsNullOrWhiteSpace(privacyPolicy.Url))
            {
                privacyPolicy.IsConfirmationNeededForCreating = await privacyPolicyConfiguration.GetShowOnContactCreationAsync();
                privacyPolicy.IsConfirmationNeededForEditing = await privacyPolicyConfiguration.GetShowOnContactEditAsync();
            }

            return privacyPolicy;
        }
    }
}
