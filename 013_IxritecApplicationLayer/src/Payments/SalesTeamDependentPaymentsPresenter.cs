/*
 * Payments presenter for customers whose payments depend on a sales team. It creates payments tied
 * to a chosen sales team and lists the sales teams the current user may use for this customer. For
 * a given sales team it also checks whether paying is blocked and whether unpaid orders,
 * compensations or booking sheet orders exist. Business-layer loading runs inside
 * CustomTaskScheduler.Schedule callbacks. Each callback writes a local that the method reads after
 * the await.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments
{
    public class SalesTeamDependentPaymentsPresenter : PaymentsPresenter
    {
        private readonly Customer _customer;

        internal SalesTeamDependentPaymentsPresenter(Customer customer)
            : base(customer, PaymentMode.SalesTeamDependent)
        {
            _customer = customer;
        }

        public async Task<EditablePayment> CreatePaymentAsync(SalesTeam salesTeam)
        {
            // The base CreateEditablePaymentAsync receives this lambda. When called with a user,
            // the lambda adds a business-layer payment for that user and sales team to the
            // customer and wraps it as an EditablePayment.
            Func<User, EditablePayment> createPaymentFunction = user => EditablePayment.Create(_customer.BlCustomer.AddPayment(user.BlUser, salesTeam.BlSalesTeam), _customer);
            return await CreateEditablePaymentAsync(createPaymentFunction);
        }

        public async Task<CollectionPresenter<SalesTeam>> GetPossibleSalesTeamsForNewPayment()
        {
            List<SalesTeam> salesTeams = new List<SalesTeam>();
            // A null current user fails on the user.BlUser access below.
            User user = ApplicationSessionContext.Instance.CurrentUser;

            // The filter is built on the calling thread; only the collection load runs in the
            // scheduled callback.
            Ixritec.BusinessLayer.SalesTeams.SalesTeamCollectionFilterBuilder filter = new Ixritec.BusinessLayer.SalesTeams.SalesTeamCollectionFilterBuilder();
            filter.FilterSalesTeamForUserAndCustomer(user.BlUser, _customer.BlCustomer);

            await CustomTaskScheduler.Schedule(() =>
            {
                Ixritec.BusinessLayer.SalesTeams.SalesTeamCollection blSalesTeams = new Ixritec.BusinessLayer.SalesTeams.SalesTeamCollection();
                blSalesTeams.LoadItems(filter);
                foreach (var blSalesTeam in blSalesTeams)
                {
                    salesTeams.Add(new SalesTeam(blSalesTeam));
                }
            });

            return new CollectionPresenter<SalesTeam>(salesTeams);
        }

        public async Task<bool> GetIsPayingBlockedAsync(SalesTeam salesTeam)
        {
            bool result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Blocking is read from the customer's data for this particular sales team, not
                // from the customer as a whole.
                Ixritec.BusinessLayer.Customers.CustomerSTData customerSTData = _customer.BlCustomer.GetSTData(salesTeam.BlSalesTeam);

                result = customerSTData.HasPaymentsBlocked;
            });

            return result;
        }

        public async Task<bool> HasUnpaidItemsAsync(SalesTeam salesTeam)
        {
            bool result = false;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The || operators short-circuit: order items are checked first, and compensations
                // and booking sheet orders are queried only if nothing unpaid was found before
                // them.
                result =  HasUnpaidOrderItems(salesTeam) || HasUnpaidCompensationItems(salesTeam) || HasUnpaidBookingSheetOrderItems(salesTeam);
            });

            return result;
        }

        /// <summary>
        /// The projection ignores its input and returns true. What comes back when no order matches
        /// is left to the base helper.
        /// </summary>
        private bool HasUnpaidOrderItems(SalesTeam salesTeam)
        {
            return GetOrdersWithUnpaidItems<bool>(filter =>
            {
                filter.FilterFinalOrdersBySalesTeam(salesTeam.BlSalesTeam);
            },
            value => true);
        }

        private bool HasUnpaidCompensationItems(SalesTeam salesTeam)
        {
            return GetCompensationsWithUnpaidItems<bool>(filter =>
            {
                filter.FilterFinalCompensationsBySalesTeam(salesTeam.BlSalesTeam);
            },
            value => true);
        }

        private bool HasUnpaidBookingSheetOrderItems(SalesTeam salesTeam)
        {
            return GetBookingSheetOrdersWithUnpaidItems<bool>(filter =>
            {
                // The booking sheet filter takes an array of sales teams, so the single team is
                // wrapped in a one-element array.
                filter.FilterBookingSheetOrdersBySalesTeam(new Ixritec.BusinessLayer.SalesTeams.SalesTeam[] { salesTeam.BlSalesTeam });
            },
            value => true);
        }
   }
}
