/*
 * Pairs a compensation type codelist item with a sales team and reports whether compensations are
 * blocked for the current activity's customer in that team.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationTypeSTData
    {
        internal CompensationTypeSTData(CodelistItem codelistItem, SalesTeam salesTeam)
        {
            Type = codelistItem;
            SalesTeam = salesTeam;
        }
        public CodelistItem Type { get; private set; }
        public SalesTeam SalesTeam { get; private set; }

        /// <summary>
        /// Returns true when the customer's own data for this sales team blocks compensations, or
        /// when it has at least one payer partner and every payer is blocked; with no payers only
        /// the customer's own flag counts.
        /// </summary>
        public async  Task<bool> GetIsCompensatingBlockedAsync()
        {
            // Throws InvalidOperationException when no customer activity is running, before any
            // customer data is loaded.
            if (ApplicationSessionContext.Instance.CurrentCustomerActivity == null)
            {
                throw new InvalidOperationException("Cannot create compensation while there is no activity started ");
            }

            var customer = await ApplicationSessionContext.Instance.CurrentCustomerActivity.GetCustomerAsync();
            var customerSTData = await customer.GetSTDataAsync(SalesTeam);
            var payers = await customerSTData.GetAvailablePayerPartnersAsync();

            var result = false;
            // The business-layer flags are read on the scheduler; result is set inside the lambda
            // and read only after the await completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                var customerSTdataBl = customer.BlCustomer.GetSTData(SalesTeam.BlSalesTeam);
                result = customerSTdataBl.HasCompensationsBlocked ||
                         (payers.Count > 0 && payers.All(x => x.BlCustomer.GetSTData(SalesTeam.BlSalesTeam).HasCompensationsBlocked));
            });

            return result;
        }

    }
}
