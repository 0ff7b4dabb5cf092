/*
 * Exposes a business-layer campaign collection to the UI as campaign presenters, a single-campaign
 * lookup, and the customers and products those campaigns involve. Each load runs inside
 * CustomTaskScheduler.Schedule. Every campaign presenter gets its ColorType from
 * CampaignColorManager right after construction. GetCustomersCollectionAsync passes the list
 * stored by GetCampaignCollectionAsync to each CampaignCustomer, which gets null if that list has
 * not been loaded yet. The optional customer is passed to every campaign presenter and, when set,
 * affects product ordering.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ColorPalettes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Campaigns
{
    using Customers = BusinessLayer.Customers;
    using Products = BusinessLayer.Products;
    using Ixritec.ApplicationLayer;

    public class CampaignsListPresenter
    {
        private readonly CampaignCollection _campaignCollection;
        private readonly EditableOrderDraft _editableOrderDraft;
        /// <summary>
        /// Shared with CampaignCustomer instances; replaced on each GetCampaignCollectionAsync
        /// call.
        /// </summary>
        private CollectionPresenter<Campaign> _campaignCollectionPresenter;
        /// <summary>
        /// May be null; GetProductsCollectionAsync then skips sorting by listing.
        /// </summary>
        private Customer _customer;

        internal CampaignsListPresenter(CampaignCollection campaignCollection, EditableOrderDraft editableOrderDraft, Customer customer)
        {
            _campaignCollection = campaignCollection;
            _editableOrderDraft = editableOrderDraft;
            _customer = customer;
        }

        public async Task<CollectionPresenter<Campaign>> GetCampaignCollectionAsync()
        {
            await CustomTaskScheduler.Schedule(delegate
            {
                List<Campaign> campaigns = new List<Campaign>();
                foreach (BusinessLayer.Campaigns.Campaign campaign in _campaignCollection)
                {
                    Campaign campaignPresenter = new Campaign(campaign, _editableOrderDraft, _customer);
                    // The colour manager takes the finished presenter, so ColorType is assigned
                    // after construction instead of being passed in.
                    campaignPresenter.ColorType = CampaignColorManager.Instance.GetCampaignColorType(campaignPresenter);
                    campaigns.Add(campaignPresenter);
                }
                _campaignCollectionPresenter = new CollectionPresenter<Campaign>(campaigns);
            });
            return _campaignCollectionPresenter;
        }

        /// <summary>
        /// Returns null when the collection has no campaign with this id. A found campaign is a new
        /// presenter, not the instance from the list built by GetCampaignCollectionAsync.
        /// </summary>
        public async Task<Campaign> GetCampaignAsync(int internalId)
        {
            Campaign result = null;
            await CustomTaskScheduler.Schedule(delegate
            {
                BusinessLayer.Campaigns.Campaign campaign = _campaignCollection.GetCampaign(internalId);
                if (campaign != null)
                {
                    result = new Campaign(campaign, _editableOrderDraft, _customer);
                    result.ColorType = CampaignColorManager.Instance.GetCampaignColorType(result);
                }
            });
            return result;
        }

        public async Task<CollectionPresenter<CampaignCustomer>> GetCustomersCollectionAsync()
        {
            CollectionPresenter<CampaignCustomer> result = null;
            // Sales teams are awaited before scheduling because the scheduled delegate is
            // synchronous and needs them for the priority sort.
            var salesTeams = await ApplicationSessionContext.Instance.CurrentUser.GetSalesTeamsForUserOnlyAsync();
            await CustomTaskScheduler.Schedule(delegate
            {
                Customers.CustomerCollection customerCollection = new Customers.CustomerCollection();
                Customers.CustomerCollectionFilterBuilder filters = new Customers.CustomerCollectionFilterBuilder();
                // Only customers that appear in this campaign collection are loaded.
                filters.FilterCustomersFromCampaings(_campaignCollection);
                Customers.CustomerSortingBuilder sortingBuilder = new Customers.CustomerSortingBuilder();
                // Customers with the highest visit priority for the current user and their teams
                // come first; the name sort below only orders customers of equal priority.
                sortingBuilder.AddSortingByVisitPriority(
					ApplicationSessionContext.Instance.CurrentUser.BlUser, 
					salesTeams.Select(x => x.BlSalesTeam),
                    SortingDirection.Descending, Customers.Customer.GetVisitPriorityData());
                sortingBuilder.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                customerCollection.LoadItems(filters, sortingBuilder);
                List<CampaignCustomer> campaignCustomers = customerCollection.Select(delegate(Customers.Customer customer)
                {
                    return new CampaignCustomer(customer, _campaignCollectionPresenter);
                }).ToList();
                result = new CollectionPresenter<CampaignCustomer>(campaignCustomers);
            });
            return result;
        }

        public async Task<CollectionPresenter<Product>> GetProductsCollectionAsync()
        {
            CollectionPresenter<Product> result = null;
            await CustomTaskScheduler.Schedule(delegate
            {
                Ixritec.BusinessLayer.Products.ProductCollection productCollection = new Ixritec.BusinessLayer.Products.ProductCollection();
                Products.ProductCollectionFilterBuilder filters = new Products.ProductCollectionFilterBuilder();
                filters.FilterProductsFromCampaings(_campaignCollection);
                // Combo products are left out even when a campaign contains them.
                filters.FilterNonComboProducts();
                Products.ProductSortingBuilder sorting = new Products.ProductSortingBuilder();
                // With a customer, products are ordered by that customer's listing and then by
                // name within the same listing; without one, by name only.
                if (_customer != null)
                {
                    sorting.AddSortingByListing(_customer.BlCustomer, BusinessLayer.Infrastructure.SortingDirection.Ascending);
                }
                sorting.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                productCollection.LoadItems(filters, sorting);
                List<Product> products = productCollection.Select(product => new Product(product)).ToList();
                result = new CollectionPresenter<Product>(products);
            });
            return result;
        }
    }
}
