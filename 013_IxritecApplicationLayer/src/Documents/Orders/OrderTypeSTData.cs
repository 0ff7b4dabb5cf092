/*
 * Pairs an order type with a sales team for one customer. Through scheduled business-layer queries
 * it answers whether ordering is blocked, whether any order item types exist for the sales team,
 * and whether the type is among the customer's available types. The checks dereference SalesTeam,
 * so it must be non-null for them to run.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.SalesTeams;
using Bl = Ixritec.BusinessLayer;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public class OrderTypeSTData
    {
        private readonly Customer _customer;

        internal OrderTypeSTData(CodelistItem codelistItem, SalesTeam salesTeam, Customer customer)
        {
            _customer = customer;
            Type = codelistItem;
            SalesTeam = salesTeam;
        }

        /// <summary>
        /// Can be set inside the assembly, so the type can be replaced after construction; the
        /// sales team cannot be changed from outside the class.
        /// </summary>
        public CodelistItem Type { get; internal set; }
        public SalesTeam SalesTeam { get; private set; }

        public async Task<bool> GetIsOrderingBlockedAsync()
        {
            bool result = false;

            // The payer partners are awaited first, outside the scheduled step, because the
            // synchronous delegate needs the finished list.
            var payers = await (await _customer.GetSTDataAsync(SalesTeam)).GetAvailablePayerPartnersAsync();

            await CustomTaskScheduler.Schedule(() =>
            {
                Bl.Customers.CustomerSTData stData = _customer.BlCustomer.GetSTData(SalesTeam.BlSalesTeam);
                // Blocked if the customer is blocked for the sales team, or if there is at least
                // one payer and every payer is blocked. With payer A blocked and B not, ordering
                // stays open; with no payers, only the customer's flag counts.
                result = stData.HasOrdersBlocked || (payers.Count > 0 && payers.All(x => x.BlCustomer.GetSTData(SalesTeam.BlSalesTeam).HasOrdersBlocked));
            });

            return result;
        }

        public async Task<bool> GetIsAvailableOrderItemTypeAsync()
        {
            bool result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The shared collection is filtered to the sales team before loading, and the
                // result is true when at least one item type remains.
                Bl.Codelists.CodelistItemCollection types = Bl.Documents.Orders.EditableOrderItemCollection.AvailableOrderItemTypes;
                var filter = new Bl.Codelists.CodelistItemCollectionFilterBuilder();
                filter.FilterCodelistItemForSalesTeams(SalesTeam.BlSalesTeam);
                types.LoadItems(filter);
                result = types.Count > 0;
            });

            return result;
        }

        public async Task<bool> GetIsTypeValidAsync()
        {
            bool result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                // A missing type counts as invalid. Otherwise it must be found by internal id
                // among the current user's types for this customer, filtered to the sales team.
                if (Type != null)
                {
                    Bl.Codelists.CodelistItemCollection types = _customer.BlCustomer.GetAvailableOrderTypes(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                    var filter = new Bl.Codelists.CodelistItemCollectionFilterBuilder();
                    filter.FilterCodelistItemForSalesTeams(SalesTeam.BlSalesTeam);
                    types.LoadItems(filter);

                    result = types.GetCodelistItem(Type.CodelistItemInternalId) != null;
                }
            });

            return result;
        }
    }
}
