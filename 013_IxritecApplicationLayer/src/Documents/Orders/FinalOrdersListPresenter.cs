/*
 * Wraps a business-layer final-order collection for the UI. GetAllFinalOrdersAsync builds the full
 * list of application-layer orders once and caches it in LoadedFinalOrders, while
 * FinalOrdersLazyLoader offers the same collection in batches. Insert keeps the cached list and
 * the loader in step, and Dispose drops the create delegate from both. GetFinalOrderAsync looks in
 * the cache before asking the business collection. The static GetAvailableFiltersAsync builds the
 * filter set offered for one customer and keeps only filters that have items to choose from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using blCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;
using blCodelistItemCollection = Ixritec.BusinessLayer.Codelists.CodelistItemCollection;
using blCustomerCollection = Ixritec.BusinessLayer.Customers.CustomerCollection;
using blCustomerCollectionFilterBuilder = Ixritec.BusinessLayer.Customers.CustomerCollectionFilterBuilder;
using blCustomerSortingBuilder = Ixritec.BusinessLayer.Customers.CustomerSortingBuilder;
using blFinalOrder = Ixritec.BusinessLayer.Documents.Orders.FinalOrder;
using blFinalOrderCollection = Ixritec.BusinessLayer.Documents.Orders.FinalOrderCollection;
using blUser = Ixritec.BusinessLayer.Users.User;
using blUserCollection = Ixritec.BusinessLayer.Users.UserCollection;
using blUserCollectionFilterBuilder = Ixritec.BusinessLayer.Users.UserCollectionFilterBuilder;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Represents object which represents presenter for list of local final orders.
    /// </summary>
    public class FinalOrdersListPresenter
    {
        private Func<blFinalOrder, FinalOrder> _finalOrderCreateAction;
        private readonly blFinalOrderCollection _loadedCollection;
        /// <summary>
        /// The lazy loader is given the same collection and delegate, so both views convert
        /// business orders the same way.
        /// </summary>
        internal FinalOrdersListPresenter(blFinalOrderCollection loadedCollection, Func<blFinalOrder, FinalOrder> finalOrderCreateAction)
        {
            _loadedCollection = loadedCollection;
            _finalOrderCreateAction = finalOrderCreateAction;
            FinalOrdersLazyLoader = new FinalOrdersLazyLoader(_loadedCollection, _finalOrderCreateAction);
        }

        /// <summary>
        /// Returns an <see cref="FinalOrdersLazyLoader"/> lazy loader.
        /// </summary>
        public FinalOrdersLazyLoader FinalOrdersLazyLoader { get; }

        /// <summary>
        /// Null means the full list has not been built yet, which is why GetFinalOrderAsync and
        /// Insert reach it through the null-conditional operator.
        /// </summary>
        internal List<FinalOrder> LoadedFinalOrders { get; private set; }

        /// <summary>
        /// Returns an awaitable task which when awaited returns <see cref="CollectionPresenter{T}"/> of <see cref="FinalOrder"/>.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<FinalOrder>> GetAllFinalOrdersAsync()
        {
            // The list is built only on the first call; later calls reuse it, including any orders
            // added through Insert since then.
            if (LoadedFinalOrders == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // The create delegate runs once per business order inside the scheduled work,
                    // so a large collection is converted away from the calling thread.
                    LoadedFinalOrders = _loadedCollection.Select(x => _finalOrderCreateAction(x)).ToList();
                });
            }

            // Each call wraps the same cached list in a new presenter.
            return new CollectionPresenter<FinalOrder>(LoadedFinalOrders);
        }

        /// <summary>
        /// Returns an awaitable task which returns final order <see cref="FinalOrder"/> or null.
        /// </summary>
        /// <param name="finalOrderInternalId">The final order id.</param>
        /// <returns></returns>
        public async Task<FinalOrder> GetFinalOrderAsync(int finalOrderInternalId)
        {
            // The cached list is searched only when it exists; if the cache is missing or has no
            // match, the business collection is queried instead.
            FinalOrder result = LoadedFinalOrders?.FirstOrDefault(x => x.FinalOrderInternalId == finalOrderInternalId);
            if (result == null)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                        // An order found here is built with the FinalOrder constructor rather than
                        // the create delegate, and it is not added to the cache, so repeated
                        // lookups build new objects.
                        blFinalOrder blFinalOrder = _loadedCollection.GetFinalOrder(finalOrderInternalId);
                        if (blFinalOrder != null)
                            result = new FinalOrder(blFinalOrder);
                });
            }

            // Null when neither the cache nor the business collection holds the id.
            return result;
        }

        internal static async Task<CollectionPresenter<FinalOrderFilter>> GetAvailableFiltersAsync(Customer customer)
        {
            List<FinalOrderFilter> filters = new List<FinalOrderFilter>();
            
            // The sales teams are awaited before the scheduled block because the sales-team filter
            // needs them when it is constructed.
            CollectionPresenter<SalesTeam> customerSalesTeams = await customer.GetAllSalesTeamsAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                filters.Add(new FinalOrderSalesTeamFilter(customerSalesTeams));
                // These helper calls load codelists, users and customers, so they run inside the
                // scheduled work.
                filters.Add(GetFinalOrderTypeFilter(customer));
                filters.Add(new FinalOrderStatusFilter());
                filters.Add(GetFinalOrderCreatedByFilter(customer));
                filters.Add(GetFinalOrderWholesalerFilter(customer));
                filters.Add(new FinalOrderValueFilter());
            });

            // Filters whose HasAvailableItems is false are dropped, and the rest keep the order in
            // which they were added.
            return new CollectionPresenter<FinalOrderFilter>(filters.Where(x => x.HasAvailableItems).ToList());
        }

        /// <summary>
        /// The index must lie within 0 to the cached list's count, or List.Insert throws. The
        /// loader inserts only when the index falls within its own loaded items, but it always
        /// raises its total count, so HasNextBatch still counts the new order.
        /// </summary>
        internal void Insert(FinalOrder finalOrder, int index)
        {
            LoadedFinalOrders?.Insert(index, finalOrder);
            FinalOrdersLazyLoader.Insert(index, finalOrder);
        }

        /// <summary>
        /// Clears the create delegate held here and the one held by the loader.
        /// </summary>
        internal void Dispose()
        {
            FinalOrdersLazyLoader.Dipsose();
            _finalOrderCreateAction = null;
        }

        private static FinalOrderTypeFilter GetFinalOrderTypeFilter(Customer customer)
        {
            // The available order types depend on both the customer and the current session user.
            blCodelistItemCollection blCodelist = customer.BlCustomer.GetAvailableOrderTypes(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            blCodelist.LoadItems();
            return new FinalOrderTypeFilter(blCodelist.Select(x => new CodelistItem(x)).ToList());
        }

        /// <summary>
        /// The current user always comes first in the list, even if that user has no final orders
        /// for the customer.
        /// </summary>
        private static FinalOrderCreatedByFilter GetFinalOrderCreatedByFilter(Customer customer)
        {
            List<User> users = new List<User>{ApplicationSessionContext.Instance.CurrentUser};
            blUserCollection blUsers = new blUserCollection();
            blUserCollectionFilterBuilder userFilter = new blUserCollectionFilterBuilder();
            userFilter.FilterAllUserWithFinalOrdersByCustomer(customer.BlCustomer);
            blUsers.LoadItems(userFilter);
            // The current user is excluded by id here so that user is not listed a second time.
            users.AddRange(blUsers.Where(x=> x.UserInternalId != ApplicationSessionContext.Instance.CurrentUser.UserInternalId).Select(x=> new User(x)).ToList());

            return new FinalOrderCreatedByFilter(users);
        }

        /// <summary>
        /// Offers wholesaler customers from the customer's own sales teams, sorted by name in
        /// ascending order.
        /// </summary>
        private static FinalOrderWholesalerFilter GetFinalOrderWholesalerFilter(Customer customer)
        {
            blCustomerCollection blCustomers = new blCustomerCollection();
            blCustomerCollectionFilterBuilder filter = new blCustomerCollectionFilterBuilder();
            blCustomerSortingBuilder sorting = new blCustomerSortingBuilder();
            sorting.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
            filter.FilterCustomersWhereCustomerIsWholesaler();
            filter.FilterCustomersForSalesTeams(customer.GetAllBlSalesTeams().ToArray());
            blCustomers.LoadItems(filter, sorting);

            return new FinalOrderWholesalerFilter(blCustomers.Select(x => new Customer(x)).ToList());
        }

    }
}
